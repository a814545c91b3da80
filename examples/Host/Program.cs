// The start: plays BepInEx's part. Loads the SideLoader stand-in and Colecao do Viajante through the
// stand-in loader, runs some frames, presses F5 once, prints the screen, then destroys the plugin.
// The log goes to the console as it is written; the .cfg lands in BepInEx/config under the
// current folder, and a second run reads it.
using System;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

Console.WriteLine("Configuracao: " + Paths.ConfigPath);
Chainloader.LoadPlugins(typeof(SideLoader.SLPlugin), typeof(ColecaoDoViajante.Plugin));
EngineHost.RunFrames(5);
EngineHost.PressKey(KeyCode.F5);
EngineHost.RunFrames(3);
Console.WriteLine("---- tela ----");
Console.WriteLine(EngineHost.ScreenDump());
Console.WriteLine("--------------");
Chainloader.UnloadAll();
EngineHost.RunFrame();
