// Starts the program on a video (an image file that stands for it) and reads commands from
// standard input, one a line; see Scene.Run.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        TextReader commands = Console.In;
        Scene scene = new Scene(Path.GetFullPath(args[0]));
        scene.Frame();
        string command;
        while ((command = commands.ReadLine()) != null)
        {
            string shown = scene.Run(command);
            if (shown != null)
                Console.WriteLine(shown);
        }
    }
}
