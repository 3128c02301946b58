/*
 * Lists the stages of a data request: none, querying and complete.
 */
namespace M2UIControl.Enums
{
    public enum DataStatus
    {
        None,
        Querying,
        Complete,
    }
}
