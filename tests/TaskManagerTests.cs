using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Core.Mes.Common.Tests
{
    /// <summary>
    /// Jobs 1 to 3: TaskManager registers, keeps alive and ends file-sending tasks.
    /// </summary>
    public class TaskManagerTests
    {
        /// <summary>
        /// Registers a SendFile task for path and returns the key that CreateTask added to Tasks.
        /// </summary>
        private static string Register(TaskManager manager, string path)
        {
            ArrayList before = new ArrayList(TaskManager.Tasks.Keys);
            string outmsg;
            Assert.True(manager.CreateTask(TaskType.SendFile, path, out outmsg));
            return TaskManager.Tasks.Keys.Cast<string>().Single(key => !before.Contains(key));
        }

        /// <summary>
        /// Job 1: a task for an existing file stands in Tasks under its ID, due 15 minutes on.
        /// </summary>
        [Fact]
        public void CreateTask_RegistersTaskDueInFifteenMinutes()
        {
            string path = Path.GetTempFileName();
            string id = Register(new TaskManager(), path);

            TaskInfo task = (TaskInfo)TaskManager.Tasks[id];
            Assert.Equal(id, task.UniqueID);
            Assert.Equal(task.StartTime.AddMinutes(15), task.PlanEndTime);
            File.Delete(path);
        }

        /// <summary>
        /// Job 1: a missing file, a blank path or a parameter that is not a string is refused
        /// (null included) with TaskInfo's message and leaves Tasks as it was.
        /// </summary>
        [Theory]
        [InlineData("no-such-file-of-core-mes-common.txt")]
        [InlineData("   ")]
        [InlineData(42)]
        [InlineData(new object[] { null })]
        public void CreateTask_RefusesBadParameter(object param)
        {
            string expected;
            new TaskInfo().CreateTask(TaskType.SendFile, param, out expected);
            int count = TaskManager.Tasks.Count;

            string outmsg;
            Assert.False(new TaskManager().CreateTask(TaskType.SendFile, param, out outmsg));
            Assert.NotEmpty(outmsg);
            Assert.Equal(expected, outmsg);
            Assert.Equal(count, TaskManager.Tasks.Count);
        }

        /// <summary>
        /// Job 1: tasks created from two threads at once all stand in Tasks, each under its own ID.
        /// </summary>
        [Fact]
        public void CreateTask_FromTwoThreads_RegistersEveryTask()
        {
            string path = Path.GetTempFileName();
            TaskManager manager = new TaskManager();
            ArrayList before = new ArrayList(TaskManager.Tasks.Keys);
            Barrier start = new Barrier(2);
            Exception error = null;
            ThreadStart create = () =>
            {
                try
                {
                    string outmsg;
                    start.SignalAndWait();
                    for (int i = 0; i < 20000; i++)
                    {
                        Assert.True(manager.CreateTask(TaskType.SendFile, path, out outmsg));
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            };
            Thread first = new Thread(create);
            Thread second = new Thread(create);
            first.Start();
            second.Start();
            first.Join();
            second.Join();

            Assert.Null(error);
            Assert.Equal(before.Count + 40000, TaskManager.Tasks.Count);
            lock (TaskManager.Tasks)
            {
                foreach (string key in new ArrayList(TaskManager.Tasks.Keys))
                {
                    if (!before.Contains(key))
                    {
                        TaskManager.Tasks.Remove(key);
                    }
                }
            }
            File.Delete(path);
        }

        /// <summary>
        /// Job 2: SetKeepTime counts from the last touch, SetTouch moves the end to now plus the keep time.
        /// </summary>
        [Fact]
        public void SetKeepTimeAndSetTouch_MovePlanEndTime()
        {
            string path = Path.GetTempFileName();
            TaskManager manager = new TaskManager();
            TaskInfo task = (TaskInfo)TaskManager.Tasks[Register(manager, path)];

            task.SetKeepTime(TimeSpan.FromHours(1));
            Assert.Equal(task.LastTouchTime.AddHours(1), task.PlanEndTime);

            DateTime before = DateTime.Now;
            manager.SetTouch(task.UniqueID);
            Assert.InRange(task.PlanEndTime, before.AddHours(1), DateTime.Now.AddHours(1));
            File.Delete(path);
        }

        /// <summary>
        /// Job 2: an unknown ID and a zero keep time are ignored.
        /// </summary>
        [Fact]
        public void UnknownIdAndZeroKeepTime_AreIgnored()
        {
            string path = Path.GetTempFileName();
            TaskManager manager = new TaskManager();
            TaskInfo task = (TaskInfo)TaskManager.Tasks[Register(manager, path)];
            DateTime planEnd = task.PlanEndTime;
            int count = TaskManager.Tasks.Count;

            manager.SetTouch("no-such-task");
            task.SetKeepTime(TimeSpan.Zero);
            Assert.Equal(planEnd, task.PlanEndTime);
            Assert.Equal(count, TaskManager.Tasks.Count);
            File.Delete(path);
        }

        /// <summary>
        /// Job 3: the monitor thread deletes the files of expired tasks and drops the tasks, a file
        /// already gone included.
        /// </summary>
        [Fact]
        public void Monitor_EndsExpiredTasks()
        {
            TaskManager manager = new TaskManager();
            string present = Path.GetTempFileName();
            string deleted = Path.GetTempFileName();
            string[] ids = { Register(manager, present), Register(manager, deleted) };
            foreach (string id in ids)
            {
                ((TaskInfo)TaskManager.Tasks[id]).SetKeepTime(TimeSpan.FromSeconds(1));
            }
            File.Delete(deleted);

            DateTime deadline = DateTime.Now.AddSeconds(40);
            while ((File.Exists(present) || ids.Any(TaskManager.Tasks.Contains)) && DateTime.Now < deadline)
            {
                Thread.Sleep(500);
            }
            Assert.False(File.Exists(present));
            Assert.DoesNotContain(ids, TaskManager.Tasks.Contains);
        }
    }
}
