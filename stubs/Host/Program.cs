// The host example, standing in for the game started with BepInEx: it builds the stand-in world,
// loads the plug-in as the loader does, runs one frame for each line of the script on standard
// input and prints the state after each; at the end it unloads the plug-in and runs one more frame.
using System;
using ReLegendThirdPerson;
using Stubs;

using Session session = new Session(typeof(Plugin).Assembly) { Out = Console.Out };
string line;
while ((line = Console.ReadLine()) != null)
{
    session.Run(line);
}
session.Unload();
session.Run("");
