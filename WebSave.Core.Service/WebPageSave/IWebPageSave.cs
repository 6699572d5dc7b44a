/*
 * Contract for a page saver that reports each finished save through an event.
 */
using System;


namespace WebSave.Core.Service.WebPageSave
{
    interface IWebPageSave
    {
        void DoSave(string URL, string title);
        event EventHandler<SaveEventArg> SaveCompleteEvent;
    }
}
