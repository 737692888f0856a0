/*
 * Numbers the eight lookup-table kinds held by SampleModel, starting at 1, so 0 is not a member.
 */
namespace LanroNo.DataModel
{
    public enum LOOKUPTABLENAMES
    {
        DAQChamberTempLookupTable = 1,
        DetectorTempLookupTable = 2,
        LampTempLookupTable = 3,
        DetLookupTable = 4,
        RefLookupTable = 5,
        BLookupTable = 6,
        B0LookupTable = 7,
        ConsentrationVector = 8,
    }
}
