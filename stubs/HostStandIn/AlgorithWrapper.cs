// Stand-in for the maker's algorithm library (not to be had): computes the intrinsic count-rate
// characteristic from the .par and .dat files that ICRProcessUnit writes, with output in the layout
// that ICRProcessUnit reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public class St_AlgorithType
    {
        /// <summary>
        /// Folder for the .par and .dat files, ending with a path separator.
        /// </summary>
        public static string GetParamPath()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "AlgorithmParam") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(strPath);
            return strPath;
        }
    }

    public class AlgorithWrapper
    {
        private class AlgorithHandle
        {
            public IntPtr Output = IntPtr.Zero;
            public int OutputLength = 0;

            public void FreeOutput()
            {
                if (Output != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Output);
                }
                Output = IntPtr.Zero;
                OutputLength = 0;
            }
        }

        private static readonly Dictionary<IntPtr, AlgorithHandle> s_dictHandles = new Dictionary<IntPtr, AlgorithHandle>();
        private static long s_nLastHandle = 0;

        /// <summary>
        /// A new handle for an algorithm this library knows, else IntPtr.Zero.
        /// </summary>
        public static IntPtr InitAlgorith(string strName, string strPath, string strCategory)
        {
            if (strName != "IntrinsicCountRateCharacteristic")
            {
                return IntPtr.Zero;
            }
            lock (s_dictHandles)
            {
                IntPtr handle = new IntPtr(++s_nLastHandle);
                s_dictHandles[handle] = new AlgorithHandle();
                return handle;
            }
        }

        public static bool UnloadAlgorith(IntPtr handle)
        {
            lock (s_dictHandles)
            {
                AlgorithHandle algorith;
                if (!s_dictHandles.TryGetValue(handle, out algorith))
                {
                    return false;
                }
                algorith.FreeOutput();
                return s_dictHandles.Remove(handle);
            }
        }

        public static void UnloadDll()
        {
            lock (s_dictHandles)
            {
                foreach (AlgorithHandle algorith in s_dictHandles.Values)
                {
                    algorith.FreeOutput();
                }
                s_dictHandles.Clear();
            }
        }

        /// <summary>
        /// 0 on success; 1 for an unknown handle, 2 for a missing or unreadable .par or .dat, 3 for a
        /// .dat that does not hold NumberOfPoints + 1 lines.
        /// </summary>
        public static int Calculate(IntPtr handle, string strParFile, string strOutPath, int nFlag)
        {
            lock (s_dictHandles)
            {
                AlgorithHandle algorith;
                if (!s_dictHandles.TryGetValue(handle, out algorith))
                {
                    return 1;
                }
                float[] arrOutput;
                try
                {
                    Dictionary<string, string> dictPar = new Dictionary<string, string>();
                    foreach (string strLine in File.ReadAllLines(strParFile))
                    {
                        int nPos = strLine.IndexOf(":=");
                        if (nPos > 0)
                        {
                            dictPar[strLine.Substring(0, nPos).Trim()] = strLine.Substring(nPos + 2).Trim().TrimEnd(';').Trim();
                        }
                    }
                    int nPoints = int.Parse(dictPar["NumberOfPoints"], CultureInfo.InvariantCulture);
                    double dHalfLife = double.Parse(dictPar["HalfLifePeriod"], CultureInfo.InvariantCulture);
                    bool bCopper = dictPar["CollectionMethod"] == "1";
                    double[][] arrRows = File.ReadAllLines(dictPar["DataPath"]).Where(line => line.Trim().Length > 0)
                        .Select(line => line.Split(',').Select(item => double.Parse(item, CultureInfo.InvariantCulture)).ToArray())
                        .ToArray();
                    if (arrRows.Length != nPoints + 1)
                    {
                        return 3;
                    }
                    arrOutput = CalculateCountRate(arrRows, dHalfLife, bCopper);
                }
                catch (Exception)
                {
                    return 2;
                }
                algorith.FreeOutput();
                algorith.Output = Marshal.AllocHGlobal(arrOutput.Length * sizeof(float));
                Marshal.Copy(arrOutput, 0, algorith.Output, arrOutput.Length);
                algorith.OutputLength = arrOutput.Length * sizeof(float);
                return 0;
            }
        }

        public static void GetOutput(IntPtr handle, ref IntPtr data, ref int nLength)
        {
            lock (s_dictHandles)
            {
                AlgorithHandle algorith;
                if (s_dictHandles.TryGetValue(handle, out algorith))
                {
                    data = algorith.Output;
                    nLength = algorith.OutputLength;
                }
            }
        }

        /// <summary>
        /// Rows are begin s, end s, counts, copper factor; row 0 is the background. Gives C max, R max,
        /// C and R at 20% count loss, then the observed rates, the true rates, the 20%-loss line and
        /// the no-loss line.
        /// </summary>
        private static float[] CalculateCountRate(double[][] arrRows, double dHalfLife, bool bCopper)
        {
            int nPoints = arrRows.Length - 1;
            double dBkgDuration = arrRows[0][1] - arrRows[0][0];
            double dBkgRate = dBkgDuration == 0 ? 0 : arrRows[0][2] / dBkgDuration;
            double[] arrObsv = new double[nPoints];
            double[] arrActivity = new double[nPoints];
            for (int i = 0; i < nPoints; i++)
            {
                double[] row = arrRows[i + 1];
                arrObsv[i] = row[2] / (row[1] - row[0]) - dBkgRate;
                double dMidTime = (row[0] + row[1]) / 2;
                arrActivity[i] = (bCopper ? row[3] : 1) * (dHalfLife > 0 ? Math.Pow(2, -dMidTime / dHalfLife) : 1);
            }
            // The weakest point has negligible count loss, so its observed rate is taken as true.
            int nRef = Array.IndexOf(arrActivity, arrActivity.Min());
            double[] arrReal = arrActivity.Select(w => arrObsv[nRef] * w / arrActivity[nRef]).ToArray();
            int nMax = Array.IndexOf(arrObsv, arrObsv.Max());

            double dR_Lose20 = 0;
            int[] arrOrder = Enumerable.Range(0, nPoints).OrderBy(i => arrReal[i]).ToArray();
            for (int k = 0; k + 1 < nPoints; k++)
            {
                int a = arrOrder[k], b = arrOrder[k + 1];
                double dRatioA = arrObsv[a] / arrReal[a], dRatioB = arrObsv[b] / arrReal[b];
                if (dRatioA >= 0.8 && dRatioB < 0.8)
                {
                    dR_Lose20 = arrReal[a] + (0.8 - dRatioA) * (arrReal[b] - arrReal[a]) / (dRatioB - dRatioA);
                    break;
                }
            }

            IEnumerable<double> output = new double[] { arrObsv[nMax], arrReal[nMax], 0.8 * dR_Lose20, dR_Lose20 }
                .Concat(arrObsv).Concat(arrReal).Concat(arrReal.Select(r => 0.8 * r)).Concat(arrReal);
            return output.Select(d => (float)d).ToArray();
        }
    }
}
