/*
 * Collects interaction requests made during a frame into a five-slot array. On CommitRequests it
 * runs only the callback of the highest-priority request, then clears every slot. It also
 * remembers, in static fields, the one prop being held and the one being latched. Pickup and latch
 * requests are passed over while the matching slot is occupied. All state is static, and Start
 * fills hands and the request array.
 */
using UnityEngine;
using System;


public class Hands : MonoBehaviour
{
    public struct RequestedInteration
    {
        public InteractType interactType;
        public float proximity;
        public Callback callback;


        public void Clear()
        {
            interactType = InteractType.none;
            proximity = -1;
            callback = null;
        }
    }
    public delegate void Callback();

    /// <summary>
    /// The numeric values are priorities compared in CommitRequests: keyPickup (5) beats leverFlip
    /// (3), and even keyDrop (0) beats none.
    /// </summary>
    public enum InteractType { keyPickup = 5, crateLatch = 4, leverFlip = 3, buttonPress = 2, crateUnlatch = 1, keyDrop = 0, none = -1 }

    public static Transform hands = null;
    private void Start()
    {
        hands = GameObject.Find("Hands").transform;
        // Requests can only be made after this allocation, and at most five fit between commits
        // because requestCount indexes this array directly.
        requestedInteractions = new RequestedInteration[5];

        for(int i = 0; i < requestedInteractions.Length; i++)
            requestedInteractions[i] = new RequestedInteration();
    }

    private static Carryable heldProp;
    private static Carryable latchedProp;

    private static RequestedInteration[] requestedInteractions;
    private static int requestCount;


    /**
     * Call with desired action to request an interaction; the highest interaction type wins
     */
    public static void RequestInteract(InteractType interact, float proximity, Callback callback)
    {
        requestedInteractions[requestCount].interactType = interact;
        requestedInteractions[requestCount].proximity = proximity;
        requestedInteractions[requestCount].callback = callback;
        // requestCount returns to zero only in CommitRequests.
        ++requestCount;
    }


    /**
     * Run the highest requested interaction and clear all requests.
     * 
     */
    public static void CommitRequests()
    {
        int index = -1;
        int highestInteractType = -1;

        for (int i = 0; i < requestedInteractions.Length; i++)
        {
            // Skip pickup request if we're already holding something
            if ((requestedInteractions[i].interactType == InteractType.keyPickup && heldProp != null) ||
                (requestedInteractions[i].interactType == InteractType.crateLatch && latchedProp != null))
                continue;

            // Strict greater-than means the earliest slot wins among equal types, and slots
            // without a callback never win; e.g. with a key held, keyPickup and leverFlip requests
            // run the lever.
            if (requestedInteractions[i].callback != null && (int)requestedInteractions[i].interactType > highestInteractType)
            {
                highestInteractType = (int)requestedInteractions[i].interactType;
                index = i;
            }
        }

        if (index != -1)
            requestedInteractions[index].callback();

        // Clear resets each slot's type to none and its callback to null, so stale entries cannot
        // win on the next commit.
        for (int i = 0; i < requestedInteractions.Length; i++)
            requestedInteractions[i].Clear();

        requestCount = 0;
    }

    public static Transform GetTransform()
    {
        return hands;
    }
    public static Vector2 HeldPosition()
    {
        return hands.position;
    }

    public static Type GetHeldPropType()
    {
        if (heldProp)
            return heldProp.GetType();
        else
            return null;
    }

    public static Carryable GetHeldProp()
    {
        return heldProp;
    }

    public static void ChangeHeldPropSignGroup(int SGID)
    {
        if (heldProp)
            heldProp.ChangeSignGroup(SGID, true);

        if (latchedProp)
            latchedProp.ChangeSignGroup(SGID, true);
    }


    public static void DetachAll()
    {
        if (heldProp)
            DropProp();

        if (latchedProp)
            UnlatchProp();
    }


    public static void PickupProp(Carryable prop)
    {
        heldProp = prop;
    }

    public static void DropProp()
    {
        if (heldProp)
        {
            heldProp = null;
        }
    }

    public static void LatchProp(Carryable prop)
    {
        latchedProp = prop;
    }

    public static void UnlatchProp()
    {
        if (latchedProp)
        {
            latchedProp = null;
        }
    }

    void Update()
    {

    }
    

    public static void EnteringPortal()
    {
        if (heldProp)
            heldProp.EnteringPortal();
    }

    public static void ExitingPortal()
    {
        if (heldProp)
            heldProp.ExitingPortal();
    }
}
