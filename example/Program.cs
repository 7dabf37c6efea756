/*
 * Registers a file-sending task for the single path argument, prints each task's due time before
 * and after touching it, then round-trips a two-row DataSet through Utility and prints the copied
 * rows.
 */
using System;
using System.Data;

namespace Core.Mes.Common.Example
{
    /// <summary>
    /// A calling program: registers a file-sending task and round-trips a DataSet.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Takes the path of the file to send as its argument.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Core.Mes.Common.Example.exe FILE");
                return 2;
            }

            TaskManager manager = new TaskManager();
            string outmsg;
            // A missing file or blank path is refused; outmsg then carries the reason and the
            // program exits with 1.
            if (!manager.CreateTask(TaskType.SendFile, args[0], out outmsg))
            {
                Console.WriteLine(outmsg);
                return 1;
            }
            // Tasks is static and shared by every TaskManager, so the loop visits all registered
            // tasks, not only this one.
            foreach (TaskInfo task in TaskManager.Tasks.Values)
            {
                Console.WriteLine("task {0} due {1:yyyy-MM-dd HH:mm:ss}", task.UniqueID, task.PlanEndTime);
                // Touching resets PlanEndTime to now plus the keep time, fifteen minutes by
                // default.
                manager.SetTouch(task.UniqueID);
                Console.WriteLine("touched, due {0:yyyy-MM-dd HH:mm:ss}", task.PlanEndTime);
            }

            DataSet ds = new DataSet("Lot");
            DataTable table = ds.Tables.Add("Wafer");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "W-01");
            table.Rows.Add(2, "W-02");

            // The rows printed come from the deserialized copy, not ds.
            DataSet copy = Utility.ReSerializable(Utility.SerializeDataSet(ds));
            foreach (DataRow row in copy.Tables["Wafer"].Rows)
            {
                Console.WriteLine("{0} {1}", row["Id"], row["Name"]);
            }
            return 0;
        }
    }
}
