/*
 * Connects UDP sockets to the script interpreter. Connect(string) binds a socket on the fixed easy
 * port at one local address, and Connect(ushort) binds further ports at that same address. Each
 * socket gets its own thread running ListenSub, which pushes (port, bytes) pairs into a queue
 * shared under a lock. Update, on Unity's main thread, drains that queue and queues an interpreter
 * call for every subroutine name registered on the packet's port. Easy-port packets are decoded as
 * one channel byte plus a 32-bit integer, and packets on other ports pass each byte as a number.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using December;
using System.Dynamic;

public class NetControl : MonoBehaviour
{
    /// <summary>
    /// Closes every socket, stops every listener thread and clears the registered names and pending
    /// packets, so a later Connect starts from nothing; it also creates MClient when it is still
    /// null, which Connect, SetReceiveEvent and Update index into.
    /// </summary>
    public void Reset()
    {
        if (MClient == null)
        {
            MClient = new SortedDictionary<ushort, (UdpClient, Thread, List<string>)>();
        }

        foreach (var v in MClient)
        {
            if (v.Value.Item2 != null) v.Value.Item2.Abort();
            v.Value.Item3.Clear();
            v.Value.Item1.Close();
            v.Value.Item1.Dispose();
        }
        MClient.Clear();

        // Listener threads may still be enqueueing, so the clear takes the same lock they use.
        lock (myReceiveBuffer)
        {
            myReceiveBuffer.Clear();
        }
        LocalAddress = null;
        EasyClient = null;
    }
    /// <summary>
    /// Unity sends this when the component is destroyed or play mode ends; the listener threads and their sockets go
    /// with it, as on Reset.
    /// </summary>
    void OnDestroy()
    {
        Reset();
    }
    /// <summary>
    /// Set by Connect(string) and reused by Connect(ushort), which binds nothing while this is
    /// null.
    /// </summary>
    public IPAddress LocalAddress;
    public UdpClient EasyClient;
    /// <summary>
    /// Filled by the listener threads and emptied by Update; each Enqueue, Dequeue and Clear runs
    /// under a lock on the queue itself.
    /// </summary>
    Queue<(ushort,byte[])> myReceiveBuffer = new Queue<(ushort, byte[])>();
    const ushort myEasyPort = 11028;
    /// <summary>
    /// Keyed by bound port: the socket, its listener thread and the subroutine names to call when a
    /// packet arrives there.
    /// </summary>
    public SortedDictionary<ushort, (UdpClient, Thread, List<string>)> MClient;
    public void Connect(string ips)
    {
        try
        {
            if (!IPAddress.TryParse(ips, out IPAddress thisipa))
            { thisipa = IPAddress.Parse("127.0.0.1"); }
            // A repeat call while the easy port is bound does nothing, so LocalAddress keeps its
            // first value.
            if (!MClient.ContainsKey(myEasyPort))
            {
                // If binding throws, the catch swallows it before LocalAddress, MClient or
                // EasyClient change.
                UdpClient thisClient = new UdpClient(new IPEndPoint(thisipa, myEasyPort));
                LocalAddress = thisipa;
                Thread newThread = new Thread(() =>
                {
                    ListenSub(thisClient, myEasyPort);
                });
                newThread.Start();

                MClient.Add(myEasyPort, (thisClient, newThread, new List<string> { }));
                EasyClient = thisClient;
            }
        }
        catch (Exception)
        {
        }
    }
    public void Connect(ushort port)
    {
        try
        {
            if (LocalAddress != null)
            {
                UdpClient thisClient = new UdpClient(new IPEndPoint(LocalAddress, port));
                Thread newThread = new Thread(() =>
                {
                    ListenSub(thisClient, port);
                });
                newThread.Start();
                MClient.Add(port, (thisClient, newThread, new List<string> { }));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Every packet leaves from EasyClient whatever the target port, so Connect(string) must have
    /// succeeded first.
    /// </summary>
    public void Send(string targetips, ushort targetport, byte[] content)
    {
        if (!IPAddress.TryParse(targetips, out IPAddress thisipa))
        { thisipa = IPAddress.Parse("127.0.0.1"); }
        EasyClient.Send(content,content.Length, new IPEndPoint(thisipa, targetport));
    }
    public void SendEasy(string targetips, byte channel, int content)
    {
        // Layout is channel then the integer in machine byte order: channel 3 and value 258 give
        // [3, 2, 1, 0, 0] on a little-endian machine.
        byte[] bytes = new byte[5];
        bytes[0] = channel;
        Array.Copy(BitConverter.GetBytes(content), 0, bytes, 1, 4);
        Send(targetips, myEasyPort, bytes);
    }
    /// <summary>
    /// Binds the port on demand and registers the name only if binding worked; names are not
    /// de-duplicated, so a name added twice is queued twice per packet.
    /// </summary>
    public void SetReceiveEvent(ushort port, string subname)
    {
        if (EasyClient != null)
        {
            if (!MClient.ContainsKey(port)) Connect(port);
            if (MClient.ContainsKey(port))
            {
                MClient[port].Item3.Add(subname);
            }
        }
    }
    public void SetReceiveEventEasy(string subname)
    {
        SetReceiveEvent(myEasyPort, subname);
    }
    public void Update()
    {
        while (myReceiveBuffer.Count > 0)
        {
            (ushort,byte[]) received;
            lock (myReceiveBuffer)
            {
                received = myReceiveBuffer.Dequeue();
            }
            ushort port = received.Item1;
            byte[] content = received.Item2;
            // Packets for ports dropped by Reset are discarded.
            if (MClient.ContainsKey(port))
            {
                string thisKeyword = $"Net_{port}_Received";
                // While this keyword is already in the interpreter's TriggeredEvents, the packet
                // is discarded instead of delivered.
                if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
                {
                    if(port == myEasyPort)
                    {
                        // Shorter easy packets are dropped and bytes after the fifth are ignored;
                        // [3, 2, 1, 0, 0] becomes channel 3, value 258 on a little-endian machine.
                        if (content.Length >= 5)
                        {
                            Number64 channel = content[0];
                            Number64 value = BitConverter.ToInt32(content, 1);
                            MGroup message = new MGroup(channel,value);
                            foreach(string subname in MClient[port].Item3)
                            {
                                // Each registered name must be a key of AllEntries, or this
                                // indexer throws.
                                DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(
                                DragManager.myInterpreter.RunTime,
                                DragManager.myInterpreter.AllEntries[subname],
                                new List<IMemory> { message },
                                null, thisKeyword));
                            }
                        }
                    }
                    else
                    {
                        // Each byte becomes an unsigned number from 0 to 255, so [7, 255] arrives
                        // as the group (7, 255).
                        MGroup message =
                        new MGroup(content.Select<byte, IMemory>(b => (Number64)b));
                        foreach (string subname in MClient[port].Item3)
                        {
                            DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(
                            DragManager.myInterpreter.RunTime,
                            DragManager.myInterpreter.AllEntries[subname],
                            new List<IMemory> { message },
                            null, thisKeyword));
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Blocks in Receive on its own thread; the sender's endpoint is filled in but not passed on,
    /// and any exception is swallowed so the loop carries on.
    /// </summary>
    public void ListenSub(UdpClient thisClient, ushort port)
    {
        while (true)
        {
            var remoteIP = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                var data = thisClient.Receive(ref remoteIP);
                lock (myReceiveBuffer)
                {
                    myReceiveBuffer.Enqueue((port, data));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
