/*
 * Maps a selection index to one of the fixed values in list, clamping any index outside the table
 * to its nearest end.
 */
namespace Cometan2
{
    public class ResumeMax
    {
        public static int nums(int sel)
        {
            int index = 0;

            // Clamping examples: sel -3 returns list[0] (100), sel 2 returns 300, and sel 9
            // returns the last entry (1000).
            if (sel < ResumeMax.list.Length)
            {
                if (sel < 0)
                {
                    index = 0;
                }
                else
                {
                    index = sel;
                }
            }
            else
            {
                index = ResumeMax.list.Length - 1;
            }

            return ResumeMax.list[index];
        }
        public static int[] list = new int[] { 100, 200, 300, 400, 500, 1000 };
    }
}
