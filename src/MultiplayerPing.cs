/*
 * Measures latency to the match by sending timestamped ping packages from a coroutine at a fixed
 * interval. It keeps sending until four echoed packages that carry this player's id and a
 * timestamp sent in this run have arrived. It then averages them into Ping, raises the optional
 * callback and drops its event listener. CheckPing must be called before any package arrives,
 * because it registers the listener and creates the timestamp list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MultiplayerPing
{
    const int pingsRequired = 4;
    const float pingInterval = 0.025f;

    int pingsCounter;
    /// <summary>
    /// Running sum of the round-trip differences; the average is taken only once pingsRequired
    /// echoes are counted.
    /// </summary>
    int pingsTime;
    /// <summary>
    /// Every timestamp sent in the current run, used to match echoes to this run's packages.
    /// </summary>
    List<long> pings;

    Action<TimeSpan> resultCallback;

    Coroutine checkPingCoroutine;
    MonoBehaviour pingCoroutineRunner;

    public TimeSpan Ping { get; private set; }
    public bool IsValid { get; private set; }
    public bool IsPinging { get; private set; }

    public MultiplayerPing()
    {
        IsValid = false;
        IsPinging = false;
        Ping = new TimeSpan ();
    }

    public void CheckPing(MonoBehaviour coroutineRunner, Action<TimeSpan> resultCallback = null) 
    {  
        pingCoroutineRunner = coroutineRunner;
        checkPingCoroutine = pingCoroutineRunner.StartCoroutine(CheckPing(resultCallback));
    }

    public void StopPinging()
    {
        if (IsPinging && pingCoroutineRunner != null)
        {
            pingCoroutineRunner.StopCoroutine(checkPingCoroutine);
        }
    }

    public void OnPingPackageReceived(PingPackage package)
    {
        // Only packages whose sender is the local player count, so the listener reacts to its own
        // pings coming back and ignores everything else.
        bool shouldProcess = package.sender == MultiplayerMatch.Instance.LocalPlayerId;
        DDebug.Log("OnPingPackageReceived:  is local user = " + shouldProcess + " contains timestamp " + package.timeStamp +"? "+ pings.Contains(package.timeStamp), LogTags.defaultTag);
        if (!shouldProcess) return;
        if (!pings.Contains (package.timeStamp)) return;
        pingsCounter++;
        pingsTime += (int)(MultiplayerDataPackage.TimeStamp - package.timeStamp);

        DDebug.Log("OnPingPackageReceived: " + pingsCounter + "/" + pingsRequired, LogTags.pvp);

        if (pingsCounter >= pingsRequired)
        {
            // The summed differences divided by four become whole milliseconds. For example,
            // differences of 40, 50, 60 and 50 sum to 200, which gives a 50 ms ping.
            Ping = new TimeSpan(0, 0, 0, 0, pingsTime / pingsRequired);
            IsValid = true;
            // Clearing IsPinging ends the send loop in the coroutine at its next while check.
            IsPinging = false;
           if (resultCallback != null)
            {
                resultCallback(Ping);
            }
            DDebug.Log("Pinging finished: ping = " + Ping, LogTags.pvp);
            EvtBase<EvtDelegate<PingPackage>>.Unregister("pvp.packageReceivedEvent", OnPingPackageReceived);
        }
    }

    /// <summary>
    /// Resets the counters, the list and the stored callback, registers for incoming packages, then
    /// sends one ping every pingInterval seconds until an echo completes the measurement.
    /// </summary>
    IEnumerator CheckPing(Action<TimeSpan> resultCallback = null)
    {
        WaitForSeconds waitForPingInterval = new WaitForSeconds (pingInterval);

        IsValid = false;
        IsPinging = false;

        if (!IsPinging)
        {
            DDebug.Log("Pinging started", LogTags.pvp);
            EvtBase<EvtDelegate<PingPackage>>.Register("pvp.packageReceivedEvent", OnPingPackageReceived);
            IsPinging = true;
            pings = new List<long>(pingsRequired);
            pingsCounter = 0;
            pingsTime = 0;
            this.resultCallback = resultCallback;

            do
            {
                SendPingPackage();
                yield return waitForPingInterval;
            }
            while (IsPinging);
        }
    }

    void SendPingPackage()
    {
        PingPackage package = new PingPackage();
        DDebug.Log("Pinging send next package", LogTags.pvp);
        package.timeStamp = MultiplayerDataPackage.TimeStamp;
        pings.Add(package.timeStamp);
        MultiplayerMatch.Instance.SendDataPackage(package, true);
    }
}
