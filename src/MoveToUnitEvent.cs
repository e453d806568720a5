/*
 * Records a squad member being ordered to move to a point, and replays that order later. The
 * subject is stored as an index from m_Record so it can be resolved again at replay time. Save and
 * Load write the index, target position and running flag to JSON and read them back under short
 * keys.
 */
using UnityEngine;
using System;

public class MoveToUnitEvent : ReplayEvent
{
    int id;
    Vector3 movePos;
    bool running;

    public MoveToUnitEvent(GameObject subject, Vector3 loc, bool bRunning)
    {
        //Record
        id = m_Record.GetIndexByObject(subject);
        movePos = loc;
        running = true;
    }

    // Built from saved JSON when a downloaded replay is loaded.
    public MoveToUnitEvent(JSONObject json)
    {
        Load(json);
    }

    public override void Execute()
    {
        //Get Object
        GameObject nObject = m_Record.GetObjectByIndex(id);
        // Replay stops with an error when the index no longer resolves or the object has no
        // SquadMemberAI.
        if (nObject == null || nObject.GetComponent<SquadMemberAI>() == null)
        {
            Debug.LogError(GetType() + ": No object with index " + id + "!");
            return;
        }

        //Cast to correct type
        SquadMemberAI member = nObject.GetComponent<SquadMemberAI>();

        // Both the squad's user target and the member's own destination are set.
        member.GetSquad().userTarget = new Squad.TargetObjective(movePos);
        member.SetDestination(movePos, running);

        //Play animation
        if (!member.IsWalk()) member.PlayWalk();

        member.ReplayStateChange();
    }

    public override JSONObject Save()
    {
        JSONObject json = base.Save();

        // The keys K, P and M must match those read in Load.
        json.AddField("K", id);

        JSONObject jP = new JSONObject(JSONObject.Type.OBJECT);
        jP.AddField("x", movePos.x);
        jP.AddField("y", movePos.y);
        jP.AddField("z", movePos.z);

        json.AddField("P", jP);
        json.AddField("M", running);
        return json;
    }

    public override bool Load(JSONObject json)
    {
        if (!base.Load(json))
            return false;

        // A missing K gives an id of -1.
        json.GetField(ref id, "K", -1);

        JSONObject jsonData = json.GetField("P");
        // Without a P object, movePos keeps its current value, which is Vector3.zero for an event
        // built from JSON.
        if (jsonData != null)
        {
            float movePosX = 0.0f;
            float movePosY = 0.0f;
            float movePosZ = 0.0f;

            jsonData.GetField(ref movePosX, "x");
            jsonData.GetField(ref movePosY, "y");
            jsonData.GetField(ref movePosZ, "z");

            movePos = new Vector3(movePosX, movePosY, movePosZ);
        }

        // A missing M defaults to running.
        json.GetField(ref running, "M", true);
        return true;
    }

    public override string DebugPrint()
    {
        string print = GetType() + " Idx:" + id + " To:" + movePos + " Start:" + running;

        return print;
    }

}
