/*
 * Does Unity's part: loads the scene and runs its frames in real time for the seconds given on the
 * command line (default 12). The server address comes from the SERVER_ADDRESS setting.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 12;
        CaltarelConstants.serverAddress = Environment.GetEnvironmentVariable("SERVER_ADDRESS") ?? CaltarelConstants.serverAddress;
        Application.version = "1.0.0";
        Scene scene = new Scene();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        int shown = -1;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            double now = clock.Elapsed.TotalSeconds;
            FrameLoop.Step((float)(now - last));
            last = now;
            if ((int)now != shown)
            {
                shown = (int)now;
                Console.WriteLine("{0} s: day alpha {1:0.00}, night alpha {2:0.00}", shown, scene.dayAndNight.Days[0].GetComponent<CanvasGroup>().alpha, scene.dayAndNight.Nights[0].GetComponent<CanvasGroup>().alpha);
            }
            Thread.Sleep(16);
        }
        Console.WriteLine("Text \"loading\": " + scene.configRemoteManager.GetLocalizationText("loading"));
        FrameLoop.UnloadScene();
    }
}
