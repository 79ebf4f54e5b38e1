/*
 * Declares asynchronous builders for sign-in, page-view, print-screen, pin and exception analytic
 * events, plus SaveEvent for storing one; each returns a Task for callers to await.
 */
using NorvaNex.Models;
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;

namespace NorvaNex.Factories
{
    public interface IEventFactory
    {
        EventHubConf EventHubConf { get; set; }
        /// <summary>
        /// success is nullable, so a sign-in outcome can be left unset.
        /// </summary>
        Task CreateSignInEvent(long duration, bool? success);
        Task CreatePageViewEvent(long duration, long performedAt, IPageModel page, IActivityModel activity);
        Task CreatePrintScreenEvent(long performedAt, IPageModel page, IActivityModel activity);
        Task CreatePinEvent(bool createPin, IAnnotationModel model, IActivityModel activity);

        Task CreateExceptionEvent(Exception ex);

        Task SaveEvent(IAnalyticEvent userEvent);
    }
}
