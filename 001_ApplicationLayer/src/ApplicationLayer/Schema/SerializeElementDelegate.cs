/*
 * Delegate type for callbacks that append an element's serialized text to a StringBuilder passed
 * in by the caller.
 */
using System.Text;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    public delegate void SerializeElementDelegate(StringBuilder sb);
}
