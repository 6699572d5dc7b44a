namespace WebSave.Core.Service.WebPageSave
{
    /// <summary>
    /// 另存任务对象
    /// </summary>
    public class TaskModel
    {
        /// <summary>
        /// 另存任务对象构造函数
        /// </summary>
        public TaskModel()
        {
            // SaveType is copied from config at construction; later config changes leave existing
            // tasks unchanged.
            SaveType = ConfigService.GetConfig().SaveType;
        }

        /// <summary>
        /// 网页地址
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// PDF标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 另存类别
        /// </summary>
        public SaveTypeEnum SaveType { get; set; }
    }
}
