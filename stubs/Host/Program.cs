// Stand-in for the host's part of the SAS client: it runs the task once, as the client does, on a
// stand-in SAS server (a folder, see OleDb.cs). It does not submit the program: it prints it.
using System;
using System.IO;
using ExtendedAttributesCSharp;
using SAS.Shared.AddIns;

namespace Host
{
    public class TaskData : ISASTaskData
    {
        public string Library { get; set; }
        public string Member { get; set; }
    }

    public class TaskConsumer : ISASTaskConsumer3
    {
        public ISASTaskData ActiveData { get; set; }
        public string AssignedServer { get; set; }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 3 || args[1].Split('.').Length != 2)
            {
                Console.Error.WriteLine("usage: Host.exe SERVER_FOLDER LIB.MEMBER STATE_FILE");
                return 2;
            }
            string[] dataset = args[1].Split('.');
            var task = new ExtendedAttributes();
            task.Consumer = new TaskConsumer
            {
                AssignedServer = args[0],
                ActiveData = new TaskData { Library = dataset[0], Member = dataset[1] }
            };
            if (!task.Initialize())
            {
                return 1;
            }
            if (File.Exists(args[2]))
            {
                task.RestoreStateFromXml(File.ReadAllText(args[2]));
            }
            if (task.Show(null) == ShowResult.ShowNoReturn)
            {
                File.WriteAllText(args[2], task.GetXmlState());
                Console.WriteLine(task.GetSasCode());
            }
            return 0;
        }
    }
}
