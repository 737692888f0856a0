/*
 * Parameterless void callback type; SerialNumber raises one whenever a field changes.
 */
namespace BitMap.Protocol
{
   public delegate void  BasicChangedEventHandler();

}
