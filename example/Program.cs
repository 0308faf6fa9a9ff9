/*
 * Runs the scene from a console. It sends engine log output to game.log, starts the GameServer and
 * builds the Scene with the URL that Start returns, then loops stepping the engine one 0.05 s
 * frame at a time. A background thread moves console lines into a blocking queue, so reading input
 * never stalls the frame loop. Commands are taken only once Time.time has reached waitUntil, so a
 * wait holds back later commands while frames keep running.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using GameServerStub;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It starts the game server stand-in on a free loopback port,
/// builds the scene, runs about 20 frames a second and reads typed commands, one a line:
/// click PATH, wait SECONDS, show [PATH], focus, quit.
/// </summary>
public static class Program
{
    private const float FrameTime = 0.05f;

    public static void Main(string[] args)
    {
        Debug.Out = File.CreateText("game.log");
        ((StreamWriter) Debug.Out).AutoFlush = true;
        var server = new GameServer();
        Scene scene = Scene.Build(server.Start());
        Console.WriteLine("农场已启动 (log: game.log). Commands: click PATH | wait SECONDS | show [PATH] | focus | quit");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // Completing the queue at end of input lets the loop end once any pending wait has run
            // out.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        float waitUntil = 0f;
        while (true)
        {
            // One command is handled per pass, and continue skips the frame step, so queued
            // commands run back to back without advancing game time.
            if (Time.time >= waitUntil && lines.TryTake(out string line))
            {
                string[] parts = line.Trim().Split(' ', 2);
                string arg = parts.Length > 1 ? parts[1].Trim() : null;
                switch (parts[0])
                {
                    case "click":
                        Console.WriteLine(scene.Click(arg));
                        break;
                    case "wait":
                        // The wait counts from now: wait 1.5 at Time.time 10 holds commands until
                        // 11.5, which is about 30 frames.
                        waitUntil = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
                        break;
                    case "show":
                        Console.Write(scene.Show(arg));
                        break;
                    case "focus":
                        // Every object gets OnApplicationFocus(true), as it would when the window
                        // regains focus.
                        Engine.SendToAll("OnApplicationFocus", true);
                        break;
                    case "quit":
                        server.Stop();
                        return;
                    case "":
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
                continue;
            }
            // The loop ends only when input is exhausted and no wait is pending, so a trailing
            // wait still plays out.
            if (Time.time >= waitUntil && lines.IsCompleted) break;
            Engine.Step(FrameTime);
            // Real time roughly follows game time at 50 ms per frame, not counting the time the
            // step itself takes.
            Thread.Sleep((int) (FrameTime * 1000));
        }
        server.Stop();
    }
}
