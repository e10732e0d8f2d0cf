/*
 * Drives a tag-locations object against LocationServer in three jobs, printing what each call
 * returns and each location-change event it raises. Run loads the tags file into LocationServer
 * before the tag-locations object exists, then attaches one console handler and runs the jobs in
 * order through Job. Job catches and prints any exception, so a failing job does not stop the ones
 * after it. Job 3 reads the tag configuration schema itself to list the parameters before and
 * after the update-rate change.
 */
using System;
using System.Globalization;
using PelveTra;
using Ubisense;
using ULocationEngine = Ubisense.ULocationEngine;

namespace Examples
{
    /// <summary>
    /// <c>Examples pelvetra &lt;tags-file&gt; [sqos fqos threshold]</c>: the stand-in server reads the tags file,
    /// then the three jobs run against it.
    /// </summary>
    public static class PelveTraExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 1 && args.Length != 4)
            {
                Console.Error.WriteLine("usage: Examples pelvetra <tags-file> [sqos fqos threshold]");
                return 2;
            }
            // With four arguments, sqos, fqos and threshold come from the command line; otherwise
            // the defaults 1, 4 and 0.5 apply.
            byte sqos = args.Length == 4 ? byte.Parse(args[1]) : (byte)1;
            byte fqos = args.Length == 4 ? byte.Parse(args[2]) : (byte)4;
            // The invariant culture means the threshold is written with a dot, as in 0.5, on every
            // locale.
            float threshold = args.Length == 4 ? float.Parse(args[3], CultureInfo.InvariantCulture) : 0.5f;

            LocationServer.Load(args[0]);
            var locations = new GARSALIAUbisenseTagLocations();
            locations.OnTagLocationChange += (text, id, x, y, z, t, err) =>
                Console.WriteLine("  OnTagLocationChange {0} ({1}) x={2} y={3} z={4} t={5:O} stderr={6}", text, id, x, y, z, t, err);

            Job("1 live tag positions", () =>
            {
                Console.WriteLine("  Init() = " + locations.Init());
                Console.WriteLine("  server re-reads " + args[0] + " and sends each line as a location update");
                // Loading the file again after Init lets its updates reach the object just
                // initialised and its handler.
                LocationServer.Load(args[0]);
            });
            Job("2 configured tags", () =>
            {
                // Printing the count before and after RefreshTags shows what the refresh changes.
                Console.WriteLine("  GetNumberofActiveTags() before RefreshTags = " + locations.GetNumberofActiveTags());
                locations.RefreshTags();
                Console.WriteLine("  GetNumberofActiveTags() = " + locations.GetNumberofActiveTags());
                Console.WriteLine("  GetActiveTags() = [" + string.Join(", ", locations.GetActiveTags()) + "]");
            });
            Job("3 update rate of all tags", () =>
            {
                PrintParameters("before");
                Console.WriteLine("  ChangeAllTagsUpdateRate({0}, {1}, {2}) = {3}", sqos, fqos, threshold,
                    locations.ChangeAllTagsUpdateRate(sqos, fqos, threshold));
                PrintParameters("after");
            });
            return 0;
        }

        internal static void Job(string name, Action job)
        {
            Console.WriteLine("job " + name + ":");
            try
            {
                job();
            }
            catch (Exception e)
            {
                // Only the exception's type name and message are printed, and Run still returns 0
                // afterwards.
                Console.WriteLine("  raised " + e.GetType().Name + ": " + e.Message);
            }
        }

        static void PrintParameters(string when)
        {
            // Each call builds its own schema and read transaction, which is disposed once the
            // rows are printed, so the before and after listings are two separate reads.
            var schema = new ULocationEngine.TagConfiguration.Schema(true);
            using (var tx = schema.ReadTransaction())
                foreach (var row in ULocationEngine.TagConfiguration.TagHasParameters.tag_(tx))
                    Console.WriteLine("  {0}: tag {1} qos {2}/{3} threshold {4} filter \"{5}\"", when, row.tag_.Id,
                        row.qos_.lower_, row.qos_.upper_, row.qos_.threshold_, row.filter_);
        }
    }
}
