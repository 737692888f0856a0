/*
 * Declares the callback signatures for serialize progress and completion, save, auto-save,
 * new-file and duration-extension notifications. None of these signatures take a sender argument.
 */
namespace LanroNo.DataModel
{
    public delegate void SerializeProgressEventHandler(int percentage);
    public delegate void SerializeFinishedEventHandler();
    public delegate void DeSerializeFinishedEventHandler();
    public delegate void DataSavedEventHandler();
    public delegate void AutoSaveEventHandler();
    public delegate void NewExcelFileCreatedEventHandler(string file);
    public delegate void DAQDurationExtendingEventHandler(bool extend);
}
