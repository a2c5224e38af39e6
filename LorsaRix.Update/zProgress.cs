/*
 * Holds two status flags and a progress text that starts empty.
 */
namespace LorsaRix.Update
{
    class zProgress
    {
        public bool initialized { get; set; }
        public bool downloading { get; set; }

        public string progText { get; set; } = string.Empty;

    }


}
