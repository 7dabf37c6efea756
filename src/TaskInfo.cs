/*
 * Holds one task's ID, timing and parameter, where the task expires at its last touch time plus a
 * keep time that defaults to 15 minutes. The constructors stamp the start and touch times from the
 * local clock. SetTouch and SetKeepTime move the planned end time. CreateTask checks the parameter
 * for the task type and stores it, and EndTask later acts on that stored parameter: for a
 * file-send task it deletes the file.
 */
using System;
using System.IO;

namespace Core.Mes.Common
{
    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TaskType : int
    {
        /// <summary>
        /// 文件发送
        /// </summary>
        SendFile = 1
    }

    /// <summary>
    /// 任务信息
    /// </summary>
    public class TaskInfo
    {
        private DateTime _startTime;
        private DateTime _touchTime;
        private DateTime _planEndTime;
        /// <summary>
        /// Both constructors assign this again, so the 15-minute default applies whichever
        /// constructor runs.
        /// </summary>
        private TimeSpan _keepTimes = new TimeSpan(0, 15, 0);

        private string _id;
        private TaskType _taskType;
        private object _parameter;

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
        }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastTouchTime
        {
            get { return _touchTime; }
        }

        /// <summary>
        /// 计划结束时间
        /// </summary>
        public DateTime PlanEndTime
        {
            get { return _planEndTime; }
        }

        /// <summary>
        /// 任务ID
        /// </summary>
        public string UniqueID
        {
            get { return _id; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskInfo(string _ID)
        {
            // SetID ignores a null or empty value, so in that case UniqueID stays null.
            SetID(_ID);

            _startTime = DateTime.Now;
            _touchTime = _startTime;
            _keepTimes = new TimeSpan(0, 15, 0);
            // For example, a task created at 10:00 gets a planned end time of 10:15.
            _planEndTime = _touchTime.Add(_keepTimes);
        }

        public TaskInfo()
        {
            _startTime = DateTime.Now;
            _touchTime = _startTime;
            _keepTimes = new TimeSpan(0, 15, 0);

            // The ID is the start time in ticks, so two instances created within the same tick get
            // the same ID.
            SetID(_startTime.Ticks.ToString());

            _planEndTime = _touchTime.Add(_keepTimes);
        }

        /// <summary>
        /// 用户Key 唯一,
        /// </summary>
        /// <param name="_ID"></param>
        public void SetID(string _ID)
        {
            // A null or empty value leaves the current ID unchanged.
            if (String.IsNullOrEmpty(_ID))
                return;

            _id = _ID;
        }

        /// <summary>
        /// 更新访问时间
        /// </summary>
        public void SetTouch()
        {

            _touchTime = DateTime.Now;
            // For example, a touch at 10:10 with the default keep time pushes the planned end time
            // to 10:25.
            _planEndTime = _touchTime.Add(_keepTimes);
        }

        /// <summary>
        /// 设置会话保持时间
        /// </summary>
        /// <param name="ts"></param>
        public void SetKeepTime(TimeSpan ts)
        {
            // A zero or negative span is ignored. The new end time is counted from the last touch,
            // not from the current time.
            if (ts.Ticks > 0)
            {
                _keepTimes = ts;
                _planEndTime = _touchTime.Add(_keepTimes);
            }
        }

        /// <summary>
        /// 创建任务
        /// </summary>
        /// <param name="taskType">任务类型</param>
        /// <param name="param">任务参数</param>
        /// <param name="outmsg">输出信息</param>
        /// <returns>是否成功</returns>
        public bool CreateTask(TaskType taskType, object param, out string outmsg)
        {
            bool result = false;
            outmsg = "";
            switch (taskType)
            {
                case TaskType.SendFile:
                    // Only a string is accepted as the file path; null or any other type returns a
                    // message.
                    if (!(param is string)) // 参数为文件路径
                    {
                        outmsg = "设置[文件发送]任务失败！，参数格式不正确！";
                        return result;
                    }
                    // The trimmed name is used only for the checks. The parameter is stored
                    // untrimmed, which is why EndTask trims it again.
                    string filename = ((string)param).Trim();
                    if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
                    {
                        outmsg = "设置[文件发送]任务失败！，文件不存在！";
                        return result;
                    }
                    _taskType = taskType;
                    _parameter = param;
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 结束任务
        /// </summary>
        /// <param name="outmsg">输出信息</param>
        /// <returns>是否成功</returns>
        public bool EndTask(out string outmsg)
        {
            bool result = false;
            outmsg = "";
            // Until CreateTask succeeds, _taskType holds the default value 0, which matches no
            // case, so EndTask returns false.
            switch (_taskType)
            {
                case TaskType.SendFile:
                    string filename = ((string)_parameter).Trim();
                    // A file that is already gone still counts as success.
                    if (File.Exists(filename))
                    {
                        try
                        {
                            File.Delete(filename);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete fills outmsg but still falls through to return true.
                            outmsg = "删除[文件发送]任务失败！\n" + ex.Message;
                        }
                    }
                    result = true;
                    break;
            }
            return result;
        }
    }
}
