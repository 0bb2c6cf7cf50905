namespace Cometan2
{
    public class ResumeMax
    {
        /// <summary>
        /// Clamps sel into the bounds of list, e.g. sel 7 returns 1000 and sel -2 returns 100.
        /// </summary>
        public static int nums(int sel)
        {
            int b = 0;
            int a = sel;
            int c = ResumeMax.list.Length;

            if (a < c)
            {
                if (sel < 0)
                {
                    b = 0;
                }
                else
                {
                    b = sel;
                }
            }
            else
            {
                // Any position at or past the end maps to the last entry.
                b = ResumeMax.list.Length - 1;
            }

            return ResumeMax.list[b];
        }
        /// <summary>
        /// Public and mutable, so an empty array here makes nums throw.
        /// </summary>
        public static int[] list = new int[] { 100, 200, 300, 400, 500, 1000 };
    }
}
