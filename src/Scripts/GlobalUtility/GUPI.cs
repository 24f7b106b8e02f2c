/*
 * Computes the first n digits of pi with a spigot that yields one decimal digit per outer pass. It
 * holds back the last digit and any run of 9s until a later pass shows whether a carry turns them
 * into the next digit and 0s.
 */
using System.Text;

namespace GlobalUtility
{
    /// <summary>
    /// 圆周率
    /// </summary>
    public static class GUPI
    {
        /// <summary>
        /// 圆周率的前n位数字(不带小数点): "31415926..."
        /// </summary>
        public static string GetString(int n)
        {
            // Rabinowitz-Wagon 连分数算法, 第一位输出的是0, 末尾的9可能还要进位, 所以多算几位
            int count = n + 10;
            // The spigot needs about 10/3 cells per digit produced, and every cell starts at 2.
            int len = count * 10 / 3 + 1;
            int[] a = new int[len];
            for (int i = 0; i < len; i++)
            {
                a[i] = 2;
            }

            StringBuilder sb = new StringBuilder();
            int nines = 0;
            int predigit = 0;
            for (int j = 0; j < count; j++)
            {
                int q = 0;
                for (int i = len; i > 0; i--)
                {
                    // Runs right to left: each cell keeps its remainder modulo 2i-1 and hands the
                    // quotient, scaled by i, to the cell on its left.
                    int x = 10 * a[i - 1] + q * i;
                    a[i - 1] = x % (2 * i - 1);
                    q = x / (2 * i - 1);
                }
                a[0] = q % 10;
                q = q / 10;
                // A 9 may still be carried into, so it is only counted. A 10 means a carry: the
                // held digit goes out one higher, and the counted 9s go out as 0s.
                if (q == 9)
                {
                    nines++;
                }
                else if (q == 10)
                {
                    sb.Append(predigit + 1);
                    sb.Append('0', nines);
                    predigit = 0;
                    nines = 0;
                }
                else
                {
                    sb.Append(predigit);
                    predigit = q;
                    sb.Append('9', nines);
                    nines = 0;
                }
            }
            // Skips the 0 that the first pass emits as its held digit, so n of 3 gives "314". The
            // 10 extra passes leave room for digits still held back at the end.
            return sb.ToString(1, n);
        }
    }
}
