/*
 * Sends a byte array to an upload server with an HTTP PUT and records the outcome in the static
 * uploadStatus. The server base is the "UploadServer" entry of the loaded GameSession dictionary
 * when present, otherwise a fixed default; the file name is appended directly.
 */
using System.Net;
using UnityEngine;

public class FileUploader : MonoBehaviour {

	public enum UploadStatus { failed, succeeded }
	public static UploadStatus uploadStatus;

	public static void UploadFile(string filename, byte[] encodedBytes)
	{
		// Set to succeeded first, so only a WebException changes it; other exception types
		// propagate and leave it at succeeded.
		uploadStatus = UploadStatus.succeeded;

		var url = "http://level-uploads.example/" + filename;
		// The configured value must end with any path separator it needs, since filename is
		// concatenated directly.
		if (LevelSave.DictionaryAvailable("GameSession") && LevelSave.GetLoadedDictionaryString("GameSession").ContainsKey("UploadServer"))
		{
			url = LevelSave.GetLoadedDictionaryString("GameSession")["UploadServer"] + filename; // a server on this machine
		}
		try
		{
			using (var client = new WebClient())
			{
				// Synchronous call that blocks until the server responds.
				client.UploadData(url, "PUT", encodedBytes);
			}

		}
		catch (WebException ex)
		{
			uploadStatus = UploadStatus.failed;
			MessageMenu.DisplayMessage("UPLOAD FAILED with message:: " + ex.Message + " :: Will try again later", 2);
		}
		
	}
}
