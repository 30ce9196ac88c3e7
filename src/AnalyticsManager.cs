/*
 * Declares an event dictionary and hook methods for enable, disable, level and frame-rate events,
 * all with empty bodies.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour {

	Dictionary<string, object> eventDic = new Dictionary<string, object>();

	void OnEnable (){
	}

	void OnDisable (){
	}

	void LevelEntered (){
	}
	void LevelExited (){
	}
	void FPSDrop (){
	}

}
