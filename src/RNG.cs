/*
 * Makes random hex strings and integers from one Random instance, created on the first call to
 * either method and shared by both. GenRandomHexString turns each value into one byte with % 256,
 * so ByteCnt 3 gives 6 uppercase hex characters, and zero or a negative count gives an empty
 * string. GenRandomInt returns Next() % MaxValue, so MaxValue must not be 0, which would throw
 * DivideByZeroException.
 */
using System;

namespace ValriZo
{
    public class RNG
    {
        static Random ran = null;//产生随机数
        /// <summary>
        /// 生成正整数的随机16进制字符串
        /// </summary>
        /// <param name="ByteCnt"></param>
        /// <returns></returns>
        public static string GenRandomHexString(int ByteCnt)
        {
            if (ran == null)
            {
                ran = new Random();
            }
            string str = "";
            while (ByteCnt > 0)
            {
                ByteCnt--;
                str += (ran.Next() % 256).ToString("X2");
            }
            return str;
        }

        /// <summary>
        /// 生成小于MaxValue的随机整数，默认MaxValue的值为intl 整型大值
        /// </summary>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        public static int GenRandomInt(int MaxValue = int.MaxValue)
        {
            if (ran == null)
            {
                ran = new Random();
            }
            int ret = ran.Next() % MaxValue;
            return ret;
        }
    }
}
