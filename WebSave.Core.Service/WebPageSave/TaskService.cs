/*
 * Runs save requests in the background through one process-wide instance. That instance owns a
 * SmartThreadPool capped at four threads and a single SaveToPDF shared by all work items, and it
 * relays that saver's completion events to its own subscribers.
 */
using System;
using Amib.Threading;

namespace WebSave.Core.Service.WebPageSave
{
    /// <summary>
    /// 另存任务服务
    /// </summary>
    public class TaskService
    {
        private static TaskService _taskService = new TaskService();

        //所有任务放入该池中
        SmartThreadPool threadPool = new SmartThreadPool();

        SaveToPDF saveToPDF;

        /// <summary>
        /// 任务队列服务构造函数
        /// </summary>
        private TaskService()
        {
            threadPool.MaxThreads = 4;//指定线程池的线程数为4

            saveToPDF = new SaveToPDF();
            saveToPDF.SaveCompleteEvent += new EventHandler<SaveEventArg>(saveToPDF_SaveCompleteEvent);
        }

        /// <summary>
        /// This runs on the pool thread that performed the save, so subscribers that touch UI must
        /// marshal the call to their own thread.
        /// </summary>
        void saveToPDF_SaveCompleteEvent(object sender, SaveEventArg e)
        {
            SaveCompleteEvent(sender, e);
        }

        /// <summary>
        /// 获取该服务的实例
        /// </summary>
        /// <returns>该服务的实例</returns>
        public static TaskService GetInstance()
        {
            return _taskService;
        }

        public event EventHandler<SaveEventArg> SaveCompleteEvent;

        /// <summary>
        /// 添加另存任务
        /// </summary>
        public void AddTask(TaskModel task)
        {
            switch (task.SaveType)
            {
                case SaveTypeEnum.PDF:
                    // Queues DoSave with the task's URL and title and returns at once. The result
                    // arrives later through SaveCompleteEvent.
                    threadPool.QueueWorkItem(new Amib.Threading.Action<string, string>(saveToPDF.DoSave), task.URL, task.Title);
                    break;
                default:
                    break;
            }
        }
    }
}
