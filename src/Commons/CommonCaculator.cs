/*
 * Small numeric helpers over float, int and double arrays. They build zero-filled or constant
 * vectors and jagged matrices, copy whole arrays or inclusive index ranges, scale values, and
 * search for minima, maxima and means. They also run two symmetric-window filters over a
 * zero-padded signal and find zero crossings. The methods keep no state, so they can be called in
 * any order. Several build on each other: the matrix copies use ZerosI2 and Zeros2, ZeroXing uses
 * the range copies and ZerosI1, and the mean and nearest-value searches use IndexMin. Matrix
 * methods take their column count from row 0.
 */
using System;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public class CommonCaculator
    {
        /// <summary>
        /// C# already zero-fills a new array, so the loop only restates the default; a negative
        /// nSamples throws when the array is created.
        /// </summary>
        public int[] ZerosI1(int nSamples)
        {
            int[] returnArray = new int[nSamples];
            for (int i = 0; i < nSamples; i++)
            {
                returnArray[i] = 0;
            }

            return returnArray;
        }

        public float[] Zeros1(int nSamples)
        {
            float[] returnArray = new float[nSamples];
            for (int i = 0; i < nSamples; i++)
            {
                returnArray[i] = 0.0f;
            }

            return returnArray;
        }

        /// <summary>
        /// Each row is its own freshly allocated array of nColumns floats, so writing into one row
        /// never changes another.
        /// </summary>
        public float[][] Zeros2(int nRows, int nColumns)
        {
            float[][] zZeros2 = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                float[] arr = new float[nColumns];
                zZeros2[i] = arr;
            }

            return zZeros2;
        }

        public int[][] ZerosI2(int nRows, int nColumns)
        {
            int[][] initI2 = new int[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                int[] arr = new int[nColumns];
                initI2[i] = arr;
            }

            return initI2;
        }

        /// <summary>
        /// Starts from a zeroed matrix and overwrites every cell, so InitI2(2, 3, -1) gives two
        /// rows of {-1, -1, -1}.
        /// </summary>
        public int[][] InitI2(int nRows, int nColumns, int nValue)
        {
            int[][] initI2 = ZerosI2(nRows, nColumns);

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nColumns; j++)
                {
                    initI2[i][j] = nValue;
                }
            }
            return initI2;
        }

        /// <summary>
        /// The minimum is seeded with fData[0][0] and the scan covers the rectangle sized by row 0,
        /// so an empty matrix or empty first row throws.
        /// </summary>
        public float FindMin(float[][] fData)
        {
            int nRows = fData.Length;
            int nColumns = fData[0].Length;
            float fMin = fData[0][0];

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nColumns; j++)
                {
                    if (fData[i][j] < fMin)
                    {
                        fMin = fData[i][j];
                    }
                }
            }
            return fMin;
        }

        /// <summary>
        /// Returns {index, value} of the first largest element; the strict comparison keeps the
        /// earlier index on ties, so {3, 7, 7, 1} gives {1, 7}. An empty array throws on signal[0].
        /// </summary>
        public int[] IndexMax(int[] signal)
        {
            int signalLength = signal.Length;
            int[] maxArrays = new int[2];
            int fMax = signal[0];
            int index = 0;

            for (int i = 0; i < signalLength; i++)
            {
                if (signal[i] > fMax)
                {
                    fMax = signal[i];
                    index = i;
                }
            }
            maxArrays[0] = index;
            maxArrays[1] = fMax;
            return maxArrays;
        }

        /// <summary>
        /// Copies the whole array into a new one; a null source and an empty source both give null
        /// rather than an empty array.
        /// </summary>
        public float[] VCopy(float[] fSource)
        {
            if (fSource == null)
            {
                return null;
            }
            int sStart = 0;
            int sEnd = fSource.Length - 1;

            if (sEnd < 0)
            {
                return null;
            }
            int length = sEnd - sStart + 1;

            float[] fDestination = new float[length];

            for (int i = 0; i < length; i++)
            {
                fDestination[i] = fSource[sStart + i];
            }

            return fDestination;
        }

        /// <summary>
        /// Deep copy: the result shares no row arrays with inData, so later edits to either matrix
        /// leave the other unchanged.
        /// </summary>
        public int[][] MatrixCopy(int[][] inData)
        {
            int nRows = inData.Length;
            int nColumns = inData[0].Length;
            int[][] outData = ZerosI2(nRows, nColumns);
            for (int r = 0; r < nRows; r++)
            {
                for (int c = 0; c < nColumns; c++)
                {
                    outData[r][c] = inData[r][c];
                }
            }
            return outData;
        }

        /// <summary>
        /// Copies the inclusive range sStart..sEnd, so (src, 2, 4) gives three elements. A null
        /// source, a negative end or an end before the start gives null, and indices outside
        /// fSource throw because the range is not clamped.
        /// </summary>
        public float[] VCopy(float[] fSource, int sStart, int sEnd)
        {
            if (fSource == null)
            {
                return null;
            }
            if (sEnd < 0 || sEnd < sStart)
            {
                return null;
            }
            int length = sEnd - sStart + 1;

            float[] fDestination = new float[length];

            for (int i = 0; i < length; i++)
            {
                fDestination[i] = fSource[sStart + i];
            }

            return fDestination;
        }

        /// <summary>
        /// Writes the scaled values into a new array and leaves fData unchanged.
        /// </summary>
        public float[] VSMult(float[] fData, float scalar)
        {
            int nData = fData.Length;
            float[] fDst = new float[nData];

            for (int i = 0; i < nData; i++)
            {
                fDst[i] = fData[i] * scalar;
            }

            return fDst;
        }

        /// <summary>
        /// Correlates the signal with the window centred on each sample and negates each sum,
        /// giving an output as long as the signal. An even-length window is first widened to an odd
        /// one by inserting a zero centre tap.
        /// </summary>
        public float[] diff1D(float[] window, float[] signal)
        {
            int lw = window.Length;
            int ls = signal.Length;
            float[] result = new float[ls];
            float[] win;
            int half_window;

            // Odd length: the window is used as given, so five taps give half_window 2.
            if (lw % 2 > 0)
            {
                half_window = lw / 2;
                win = new float[lw];
                for (int i = 0; i < lw; i++)
                {
                    win[i] = window[i];
                }
            } // odd window length
            else
            {
                // Even length, e.g. {a, b, c, d}: half_window is 2 and win becomes {a, b, 0, c,
                // d}, putting the first half left of the centre and the second half right of it.
                half_window = lw / 2;
                win = new float[lw + 1];
                win[half_window] = 0.0f;
                for (int i = 0; i < half_window; i++)
                {
                    win[i] = window[i];
                    win[(half_window + 1) + i] = window[half_window + i];
                }
                lw++;
            }

            // Padding half_window zeros on each side keeps every window position in the loop below
            // inside temp.
            float[] temp = new float[ls + 2 * half_window];

            for (int i = 0; i < ls + 2 * half_window; i++)
                temp[i] = 0.0f;

            for (int i = 0; i < ls; i++)
                temp[half_window + i] = signal[i];

            for (int i = 0; i < ls; i++)
            {
                float sum = 0.0f;
                for (int j = -half_window; j <= half_window; j++)
                {
                    // temp index half_window + j + i is signal sample i + j and win index
                    // half_window + j is the tap at offset j, so taps are applied unflipped.
                    sum = sum + temp[half_window + j + i] * win[half_window + j];
                }
                result[i] = -sum;
            }

            // Outputs near each edge mix in padding zeros, so they are replaced by linear
            // extrapolation, result[k] = 2·result[k+1] − result[k+2] at the start and the mirrored
            // form at the end; walking outward lets each step use values already replaced.
            for (int i = 0; i <= half_window; i++)
            {
                result[half_window - i] = 2 * result[half_window - i + 1] - result[half_window - i + 2];
                result[ls - 1 - half_window + i] = 2 * result[ls - 1 - half_window + i - 1] - result[ls - 1 - half_window + i - 2];
            }

            return result;
        }

        /// <summary>
        /// Returns the indices, offset by nStart, where the slice changes sign, keeping the sample
        /// nearer to zero. Consecutive duplicate indices are dropped; no crossing gives an empty
        /// array.
        /// </summary>
        public int[] ZeroXing(float[] z, int nStart, int nEnd)
        {
            // 处理数据
            float[] sliceArray = VCopy(z, nStart, nEnd);

            // 数据判断
            int len = sliceArray.Length;
            // zeroAll has room for one crossing per slice sample, and q counts the entries filled.
            int[] zeroAll = ZerosI1(len);
            bool hasNonZero = false; int i;
            // Finds the first non-zero sample so that its sign can set the starting direction.
            for (i = 0; i < len; i++)
            {
                if (sliceArray[i] != 0)
                {
                    hasNonZero = true;
                    break;
                }
            }
            // 数据斜率
            bool isPositive = false; // 负斜率
            // The sign of the first non-zero sample decides which sign change is looked for first.
            if (sliceArray[i] > 0) isPositive = true;
            // 得到交点
            int q = 0;
            bool b_loop = false;
            // Scanning starts at 1 so every sample can be compared with the one before it.
            i = 1;
            while (!b_loop)
            {
                if (i > len - 1) break;
                else if (sliceArray[i] == 0)
                {
                    // An exactly zero sample records the index before it, offset by nStart, and
                    // leaves the direction flag unchanged.
                    zeroAll[q] = i - 1 + nStart;
                    i++;
                    q++;
                    continue;
                }

                if (isPositive == true)
                {
                    if (sliceArray[i] < 0)
                    {
                        // Of the two samples straddling the crossing, the one nearer zero is kept:
                        // with nStart 10 and 0.4, −0.1 at slice indices 4 and 5 it records 15, and
                        // with 0.1, −0.4 it records 14.
                        if (Math.Abs(sliceArray[i]) < Math.Abs(sliceArray[i - 1]))
                        {
                            zeroAll[q] = i + nStart;
                        }
                        else
                        {
                            zeroAll[q] = i - 1 + nStart;
                        }
                        q++;
                        // After a fall below zero, the next crossing recorded must be a rise above
                        // zero.
                        isPositive = false;
                        i += 1;
                    }
                    else
                    {
                        i += 1;
                    }
                }
                else
                {
                    // Mirror case of the positive branch: a rise above zero is recorded the same
                    // way and flips the flag back.
                    if (sliceArray[i] > 0)
                    {
                        if (Math.Abs(sliceArray[i]) < Math.Abs(sliceArray[i - 1]))
                        {
                            zeroAll[q] = i + nStart;
                        }
                        else
                        {
                            zeroAll[q] = i - 1 + nStart;
                        }
                        q++;
                        isPositive = true;
                        i += 1;
                    }
                    else
                    {
                        i += 1;
                    }
                }
            }
            // 过滤得到最终交点
            if (q == 0)
            {
                return new int[0];
            }
            // Trims zeroAll to the q entries actually recorded.
            int[] xArray = VCopy(zeroAll, 0, q - 1);
            int[] xFinal = ZerosI1(xArray.Length);
            xFinal[0] = xArray[0];
            q = 0;
            // xIndex holds the last kept value and only a different value is appended, so {15, 15,
            // 22} becomes {15, 22}; equal values that are not adjacent are both kept.
            int xIndex = xFinal[0];
            i = 1;
            for (; i < xArray.Length; i++)
            {
                int index = xArray[i];
                if (index == xIndex)
                {
                    xIndex = index;
                    continue;
                }
                q++;
                xFinal[q] = index;
                xIndex = index;
            }
            // q is now the position of the last kept entry, so the inclusive copy returns q + 1
            // values.
            return VCopy(xFinal, 0, q);
        }

        /// <summary>
        /// Same inclusive-range rule as the float overload: a null source, a negative end or an end
        /// before the start gives null.
        /// </summary>
        public int[] VCopy(int[] fSource, int sStart, int sEnd)
        {
            if (fSource == null)
            {
                return null;
            }
            if (sEnd < 0 || sEnd < sStart)
            {
                return null;
            }
            int length = sEnd - sStart + 1;

            int[] fDestination = new int[length];

            for (int i = 0; i < length; i++)
            {
                fDestination[i] = fSource[sStart + i];
            }

            return fDestination;
        }

        /// <summary>
        /// Smooths the signal with the window normalised to sum to one, over a zero-padded copy.
        /// The edge outputs are then restored from the raw signal.
        /// </summary>
        public float[] fir1D(float[] window, float[] signal)
        {
            int lw = window.Length;
            int ls = signal.Length;
            float[] result = new float[ls];
            float[] win;
            int half_window;

            if (lw % 2 > 0)
            {
                half_window = lw / 2;
                win = new float[lw];
                for (int i = 0; i < lw; i++)
                {
                    win[i] = window[i];
                }
            } // odd window length
            else
            {
                half_window = lw / 2;
                win = new float[lw + 1];
                // Unlike diff1D, the inserted centre tap is 1, so {1, 1} becomes {1, 1, 1} and
                // normalises to thirds.
                win[half_window] = 1.0f;
                for (int i = 0; i < half_window; i++)
                {
                    win[i] = window[i];
                    win[(half_window + 1) + i] = window[half_window + i];
                }
                lw++;
            }

            // normalize the window
            float sum = 0;
            for (int i = 0; i < lw; i++)
            {
                sum = sum + win[i];
            }
            // Dividing every tap by the tap total makes the taps sum to one, so a constant signal
            // comes out unchanged away from the edges.
            sum = (float)(1.0 / sum);
            for (int i = 0; i < lw; i++)
            {
                win[i] = sum * win[i];
            }

            // convolve

            float[] temp = new float[ls + 2 * half_window];

            for (int i = 0; i < ls + 2 * half_window; i++)
                temp[i] = 0.0f;

            for (int i = 0; i < ls; i++)
                temp[half_window + i] = signal[i];

            for (int i = 0; i < ls; i++)
            {
                float convsum = 0.0f;
                for (int j = -half_window; j <= half_window; j++)
                {
                    convsum = convsum + temp[half_window + j + i] * win[half_window + j];
                }
                result[i] = convsum;
            }

            // The first and last half_window + 1 outputs, where padding zeros would pull the sum
            // toward zero, are replaced by the raw input values.
            for (int i = 0; i <= half_window; i++)
            {
                result[i] = signal[i];
                result[ls - 1 - i] = signal[ls - 1 - i];
            }


            // fixed out the edge
            return result;
        }

        /// <summary>
        /// Seeded with the first element, so an empty array throws.
        /// </summary>
        public float FindMin(float[] fData)
        {
            float fMin = fData[0];

            for (int j = 0; j < fData.Length; j++)
            {
                if (fData[j] < fMin)
                {
                    fMin = fData[j];
                }
            }
            return fMin;
        }

        /// <summary>
        /// Writes fData[i] * scalar + offSet into a new array; scalar 2 and offSet 1 map {0, 3} to
        /// {1, 7}.
        /// </summary>
        public float[] VSMultAdd(float[] fData, float scalar, float offSet)
        {
            int nData = fData.Length;

            float[] fDst = new float[nData];

            for (int i = 0; i < nData; i++)
            {
                fDst[i] = fData[i] * scalar + offSet;
            }

            return fDst;
        }

        /// <summary>
        /// Integer form of VSMultAdd, applied cell by cell into a new matrix built from row 0's
        /// column count.
        /// </summary>
        public int[][] MatrixSMultAddI(int[][] inData, int scalar, int offSet)
        {
            int nRows = inData.Length;
            int nColumns = inData[0].Length;
            int[][] outData = ZerosI2(nRows, nColumns);
            for (int r = 0; r < nRows; r++)
            {
                for (int c = 0; c < nColumns; c++)
                {
                    outData[r][c] = inData[r][c] * scalar + offSet;
                }
            }
            return outData;
        }

        public float[][] MatrixCopy(float[][] inData)
        {
            int nRows = inData.Length;
            int nColumns = inData[0].Length;
            float[][] outData = Zeros2(nRows, nColumns);
            for (int r = 0; r < nRows; r++)
            {
                for (int c = 0; c < nColumns; c++)
                {
                    outData[r][c] = inData[r][c];
                }
            }
            return outData;
        }

        /// <summary>
        /// Narrows every double to float, so values keep only about seven significant digits.
        /// </summary>
        public float[][] MatrixCopy(double[][] inData)
        {
            int nRows = inData.Length;
            int nColumns = inData[0].Length;
            float[][] outData = Zeros2(nRows, nColumns);
            for (int r = 0; r < nRows; r++)
            {
                for (int c = 0; c < nColumns; c++)
                {
                    outData[r][c] = (float)inData[r][c];
                }
            }
            return outData;
        }

        /// <summary>
        /// Builds the absolute difference of each element from value and takes IndexMin's index, so
        /// the first closest element wins: for {1, 4, 6} and 5 the differences are {4, 1, 1} and
        /// the result is 1.
        /// </summary>
        public int GetIndex(float[] x, float value)
        {
            int nRows = x.Length;
            float[] err = new float[nRows];
            int i = 0;
            for (i = 0; i < nRows; i++)
            {
                err[i] = Math.Abs(x[i] - value);
            }
            return (int)IndexMin(err)[0];
        }

        /// <summary>
        /// Returns {index, value} of the first smallest element, both as floats. The search starts
        /// from 1e12 with index −1, so only elements below 1e12 can be picked.
        /// </summary>
        public float[] IndexMin(float[] signal)
        {
            int signalLength = signal.Length;
            float[] minArrays = new float[2];
            float fMin = 1e12f;
            int index = -1;

            for (int i = 0; i < signalLength; i++)
            {
                if (signal[i] < fMin)
                {
                    fMin = signal[i];
                    index = i;
                }
            }
            minArrays[0] = index;
            minArrays[1] = fMin;
            return minArrays;
        }

        /// <summary>
        /// Returns {row, column, mean}: the mean over the rectangle sized by row 0, and the
        /// position of the cell closest to that mean.
        /// </summary>
        public float[] IndexMean(float[][] signal)
        {
            int nRows = signal.Length;
            int nColumns = signal[0].Length;
            float[] res = new float[3];
            float average = 0f;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nColumns; j++)
                {
                    average += signal[i][j];
                }
            }
            average = average / (nRows * nColumns);
            int[] rc = GetIndex(signal, average);
            res[0] = rc[0];
            res[1] = rc[1];
            res[2] = average;
            return res;
        }

        /// <summary>
        /// Flattens the matrix row by row, so flat position ser maps back to row ser / nColumns and
        /// column ser % nColumns; with 3 columns, position 7 is row 2, column 1.
        /// </summary>
        public int[] GetIndex(float[][] x, float value)
        {
            int nRows = x.Length;
            int nColumns = x[0].Length;
            int[] result = new int[2];
            float[] err = new float[nRows * nColumns];
            int ser = 0;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nColumns; j++)
                {
                    err[ser] = Math.Abs(x[i][j] - value);
                    ser++;
                }
            }
            ser = (int)IndexMin(err)[0];
            result[0] = ser / nColumns;
            result[1] = ser % nColumns;

            return result;
        }

        /// <summary>
        /// Returns {index of the element closest to the mean, mean}: for {1, 2, 6} the mean is 3
        /// and the closest element is 2 at index 1.
        /// </summary>
        public float[] IndexMean(float[] signal)
        {
            int signalLength = signal.Length;
            float[] res = new float[2];
            float average = 0f;
            foreach (float item in signal)
            {
                average += item;
            }
            average = average / (signalLength);

            int c = GetIndex(signal, average);
            res[0] = c;
            res[1] = average;

            return res;
        }
    }
}
