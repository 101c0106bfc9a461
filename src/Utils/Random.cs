/*
 * Draws pass/fail results against a percentage with three decimal places, using one shared
 * Xorshift generator held by a lazily created singleton. ExecRandomTest runs ten thousand draws
 * through CheckSuccess and ten thousand through UnityEngine.Random, and logs the observed rates so
 * the two can be compared.
 */
using UnityEngine;
using System;
using Math;

namespace Utils
{
    public class Random
    {
        const float CORRECTION_VALUE = 1000.0f;     // 小数点3位まで判定するため値補正
        const uint SURPLUS_VALUE = 100000;          // 余り数計算　下5桁まで（小数点3位まで判定）

        static Random _instance;
        Xorshift Xorshift;

        Random()
        {
            Xorshift = new Xorshift();
        }

        public static Random Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Random();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Scales the percentage by 1000 and truncates it, then passes if the result beats a draw
        /// reduced to 0..99999. For 12.345 the threshold is 12345, so the chance is 12345 in
        /// 100000, or 12.345%. Negative ratios use their absolute value, and 100 or more gives at
        /// least 100000, which beats every remainder.
        /// </summary>
        public bool CheckSuccess(float successRatio)
        {
            uint success = (uint)(System.Math.Abs(successRatio) * CORRECTION_VALUE);

            if (success > Xorshift.Next() % SURPLUS_VALUE)
            {
                return true;
            }

            return false;
        }

        public void ExecRandomTest(float successRatio)
        {
            Debug.Log(string.Format("success ratio = {0}%", successRatio));
            int successCount = 0;
            int failureCount = 0;

            for (int i = 0; i < 10000; i++)
            {
                if (CheckSuccess(successRatio))
                {
                    successCount++;
                }
                else
                {
                    failureCount++;
                }
            }

            Debug.Log("Xorshift result");

            int total = successCount + failureCount;
            Debug.Log(string.Format("real success ratio = {0}%", ((float)successCount / total) * 100.0f));
            Debug.Log(string.Format("total count = {0}  success count = {1}  failure count = {2}", total, successCount, failureCount));

            Debug.Log("unity random result");
            successCount = 0;
            failureCount = 0;

            // Range with int arguments excludes its upper bound, so the draws fall in 1..99999 and
            // success must exceed them; the threshold is computed the same way as in CheckSuccess.
            uint success = (uint)(Mathf.Abs(successRatio) * CORRECTION_VALUE);
            for (int i = 0; i < 10000; i++)
            {
                if (success > (uint)UnityEngine.Random.Range(1, SURPLUS_VALUE))
                {
                    successCount++;
                }
                else
                {
                    failureCount++;
                }
            }

            total = successCount + failureCount;
            Debug.Log(string.Format("real success ratio = {0}%", ((float)successCount / total) * 100.0f));
            Debug.Log(string.Format("total count = {0}  success count = {1}  failure count = {2}", total, successCount, failureCount));
        }
    }
}
