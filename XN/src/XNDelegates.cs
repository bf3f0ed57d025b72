/*
 * Declares a callback type that takes only a sender object.
 */
namespace XN
{
    public delegate void SimpleDelegate(object sender);
}
