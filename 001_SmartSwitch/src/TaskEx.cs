using System.Threading.Tasks;

namespace Smart_Switch
{
    public static class TaskEx
    {
        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
