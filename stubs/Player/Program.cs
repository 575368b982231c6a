// The player's entry point: the scene is one GameObject with the Futile and TDGame components.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Player player = new Player(typeof(Futile).FullName, typeof(TDGame).FullName);
        string line;
        while ((line = Console.ReadLine()) != null && player.Execute(line))
        {
        }
        // The app closes: at Application.Quit or the end of the input.
        Host.End();
    }
}
