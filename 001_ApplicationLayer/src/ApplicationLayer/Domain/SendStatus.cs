/*
 * Five send states; Undefined comes first, so an unset value reads as Undefined.
 */
namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public enum SendStatus { Undefined, Runing, Completed, Cancel, Failed }
}
