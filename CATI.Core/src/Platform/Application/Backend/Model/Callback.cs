using System;
using SQLite;

namespace CATI.Core.Platform.Application.Backend.Model
{
    /// <summary>
    /// Each public property becomes a column in the SQLite-net store, and records are matched by
    /// InstanceId, their key.
    /// </summary>
    public class Callback
    {
        public Callback()
        {
            // New entries start as PENDING, so a saved callback keeps that status until
            // UpdateTaskAsync changes it.
            CallbackStatus = CallbackStatus.PENDING;
        }

        public long Status { get; set; }
        public DateTime Date { get; set; }
        public DateTime CallBackTimeOn { get; set; }
        public string CallBackDate { get; set; }
        public string CallBackTime { get; set; }
        public string QuestionnaireId { get; set; }
        public string QuestionnaireName { get; set; }
        public string Description { get; set; }
        [PrimaryKey]
        public string InstanceId { get; set; }
        public string LanguageName { get; set; }    
        public CallbackStatus CallbackStatus { get; set; }
        public string OwnerCallBackDate { get; set; }
        public string OwnerCallBackTime { get; set; }
    }
}
