/*
 * Requirement-check events, the statuses a requirement check can report, and a callback that
 * receives each status.
 */
namespace CyriLia.Framework.Config
{
    public enum RequirementEvents
    {
        Completed,
        Fail
    }

    public enum RequirementStatus
    {
        Stopped,
        Waiting,
        CheckRequirements,
        Ready,
        Error,
    }

    public delegate void RequirementsHandler(RequirementStatus status);
}
