/*
 * Pairs a byte output identifier with its display name.
 */
namespace Smart_Switch
{
    public class TotalOutputs
    {
        public byte OutputID { get; set; }
        public string OutputName { get; set; }
    }
}
