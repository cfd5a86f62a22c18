// The host's part of running one activity, as AutoMate does it: the step's binder is read from an XML file whose
// root element names the binder, the runtime is found by its [ActivityRuntime(Executes = ...)], it runs, and what
// it produced is printed. Ctrl+C asks the running step to abort.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using AutoMate.Plugins;
using AutoMate.Plugins.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Runtime;
using AutoMate.Plugins.Runtime;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Picks the runtime class whose ActivityRuntime attribute names a type called ACTIVITY
        // plus "Activity", so "CreateUser" finds the runtime that executes CreateUserActivity; a
        // wrong argument count gives null and takes the usage path.
        var runtimeType = args.Length != 2 ? null : typeof(ActiveDirectoryPluginRuntime).Assembly.GetTypes()
            .FirstOrDefault(t => t.GetCustomAttribute<ActivityRuntimeAttribute>()?.Executes.Name == args[0] + "Activity");
        if (runtimeType == null)
        {
            Console.Error.WriteLine("usage: RunActivity.exe ACTIVITY STEP.xml (ACTIVITY as CreateUser, ListObjectPath...)");
            // Exit codes are 2 for bad arguments, 1 when the step failed or was aborted, and 0
            // otherwise.
            return 2;
        }
        object binder;
        using (var reader = XmlReader.Create(args[1]))
        {
            // Moves past the XML declaration to the root element, whose local name must match
            // exactly one type name in the plug-in's assembly, or Single throws; the serializer
            // then reads from that element.
            reader.MoveToContent();
            var binderType = typeof(ActiveDirectoryPlugin).Assembly.GetTypes().Single(t => t.Name == reader.LocalName);
            binder = new XmlSerializer(binderType).Deserialize(reader);
        }

        var runtime = (ActivityRuntime)Activator.CreateInstance(runtimeType);
        // Setting Cancel keeps the process alive, so the step can notice the flag and stop, and
        // its output is still printed.
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; runtime.IsTaskAborting = true; };
        Exception error = null;
        // Only the two activity failure kinds are caught; any other exception ends the program
        // unhandled.
        try
        {
            runtime.Run(binder);
        }
        catch (Exception e) when (e is ActivityException || e is AmAbortException)
        {
            error = e;
        }

        // This also runs after a failure, so the log, variables and datasets produced before it
        // are shown.
        runtime.LogLines.ForEach(line => Console.WriteLine("log: " + line));
        foreach (var variable in runtime.Variables)
            Console.WriteLine("variable {0} = {1}", variable.Key, variable.Value);
        foreach (var dataset in runtime.Datasets)
        {
            Console.WriteLine("dataset {0}: {1} rows", dataset.Key, dataset.Value.Rows.Count);
            foreach (DataRow row in dataset.Value.Rows)
                Console.WriteLine("  " + string.Join(" | ", dataset.Value.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + row[c])));
        }
        if ((runtime as ConditionalActivityRuntime)?.Result is bool result)
            Console.WriteLine("result: " + result);
        if (error is ActivityException activityError)
            Console.WriteLine("error {0}: {1}", activityError.Code, activityError.Message);
        else if (error != null)
            Console.WriteLine("aborted");
        return error == null ? 0 : 1;
    }
}
