using System;
using System.Collections;
using System.Threading;

namespace Core.Mes.Common
{
    /// <summary>
    /// 任务管理器
    /// </summary>
    public class TaskManager
    {
        /// <summary>
        /// 任务监控线程
        /// </summary>
        private Thread taskMonitor = new Thread(new ThreadStart(Kill_InvalidTask));

        /// <summary>
        /// 任务列表
        /// </summary>
        public static Hashtable Tasks = new Hashtable();

        /// <summary>
        /// 创建一个新任务
        /// </summary>
        /// <param name="taskType">任务类型</param>
        /// <param name="param">任务参数</param>
        /// <param name="outmsg">输出信息</param>
        /// <returns>是否成功</returns>
        public bool CreateTask(TaskType taskType, object param, out string outmsg)
        {
            // outmsg must be assigned on every path because it is an out parameter; the failure
            // message from TaskInfo.CreateTask overwrites this value.
            outmsg = "";
            TaskInfo tinfo = null;
            bool exists;
            // The ID is the creation time in ticks, so two calls in the same clock tick collide;
            // the loop retries until a key not yet in Tasks is produced. The lock keeps the check
            // and the Add together and lets one thread at a time write to Tasks.
            lock (Tasks)
            {
                do
                {
                    tinfo = new TaskInfo();
                    exists = Tasks.Contains(tinfo.UniqueID);
                }
                while (exists);

                // The job is registered only after validation succeeds, so a failed create leaves
                // Tasks unchanged and returns TaskInfo's message.
                if (!tinfo.CreateTask(taskType, param, out outmsg))
                {
                    return false;
                }
                Tasks.Add(tinfo.UniqueID, tinfo);
                return true;
            }
        }

        /// <summary>
        /// 更新任务
        /// </summary>
        /// <param name="TaskID">任务ID</param>
        public void SetTouch(string TaskID)
        {
            // An unknown or already-swept ID is ignored silently, so a late refresh cannot bring
            // an ended job back.
            if (Tasks.Contains(TaskID))
            {
                TaskInfo tInfo = (TaskInfo)Tasks[TaskID];
                tInfo.SetTouch();
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskManager()
        {
            taskMonitor.IsBackground = true;
            taskMonitor.Start();
        }

        /// <summary>
        /// 监控线程，检查失效任务
        /// </summary>
        public static void Kill_InvalidTask()
        {
            while (true)
            {
                // Expiry is checked at most every 30 seconds, so a job may outlive its PlanEndTime
                // by up to that long.
                Thread.Sleep(30000); // 等待30秒

                try
                {
                    string outmsg = "";
                    DateTime _dtNow = DateTime.Now;
                    // The keys are copied first because removing from a Hashtable while
                    // enumerating it throws.
                    foreach (string TaskID in new ArrayList(Tasks.Keys))
                    {
                        try
                        {
                            TaskInfo tinfo = (TaskInfo)Tasks[TaskID];
                            if (tinfo.PlanEndTime < _dtNow)
                            {
                                // A job whose EndTask returns false stays in Tasks and is tried
                                // again on every later sweep.
                                if (tinfo.EndTask(out outmsg))
                                {
                                    lock (Tasks)
                                    {
                                        Tasks.Remove(TaskID);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
    }
}
