/*
 * Builds the scene tree, then runs it through Terminal on the console's input and output.
 */
using Crazy2026.Example;
using Godot;

Terminal.Run(Game.Start(), System.Console.In, System.Console.Out);
