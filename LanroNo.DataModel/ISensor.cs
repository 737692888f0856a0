/*
 * Minimal sensor contract made of a numeric SID and a name, both settable.
 */
namespace LanroNo.DataModel
{
    public interface ISensor
    {
        uint SID { get; set; }
        string SName { get; set; }
    }
}
