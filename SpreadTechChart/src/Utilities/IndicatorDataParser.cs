// TechChart's class of the same name, in SpreadTechChart's namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadTechChart.Models;

namespace SpreadTechChart.Utilities
{
    /// <summary>
    /// Turns price bars into indicator series. Each output list lines up one-to-one with the source
    /// by index and TradingTime. Every method except ParseToEMA reads High, Low or Close through a
    /// KDataModel cast, so those inputs must be KDataModel entries.
    /// </summary>
    internal static class IndicatorDataParser
    {
        public static List<DataModel> ParseToSMA(List<DataModel> sourceData, int period)
        {
            List<DataModel> result = new List<DataModel>();
            for (int index = 0; index < sourceData.Count; index++)
            {
                double average = double.NaN;
                // Bars before the first full window stay NaN. With period 3, the first average
                // lands at index 2 and covers closes 0 to 2.
                if (index >= period - 1)
                {
                    average = 0d;
                    for (int offset = 0; offset < period; offset++)
                    {
                        average += (sourceData[index - offset] as KDataModel).Close;
                    }
                    average /= period;
                }
                result.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = average });
            }
            return result;
        }

        /// <summary>
        /// Accepts KDataModel bars, which use Close, or plain DataModel entries, which use Value,
        /// so an already derived series can be smoothed again.
        /// </summary>
        public static List<DataModel> ParseToEMA(List<DataModel> sourceData, int period, int smooth)
        {
            List<DataModel> result = new List<DataModel>();
            // The weight of the newest value. With smooth 2 and period 9, it is 2 / 10 = 0.2.
            double multiplier = smooth / (1d + period);
            double sum = 0d;
            for (int index = 0; index < sourceData.Count; index++)
            {
                double ema = double.NaN;
                // From index period - 1 on, the weighted formula builds on the previous output.
                // The period must be at least 2, so that result.Last() has a value when this
                // branch first runs.
                if (index >= period - 1)
                {
                    KDataModel kData = sourceData[index] as KDataModel;
                    if (kData != null)
                    {
                        ema = kData.Close * multiplier + result.Last().Value * (1d - multiplier);
                    }
                    else
                    {
                        ema = sourceData[index].Value * multiplier + result.Last().Value * (1d - multiplier);
                    }
                }
                else
                {
                    KDataModel kData = sourceData[index] as KDataModel;
                    if (kData != null)
                    {
                        sum += kData.Close;
                    }
                    else
                    {
                        sum += sourceData[index].Value;
                    }
                    // Until then the output is the running mean of the values so far, which seeds
                    // the weighted part.
                    ema = sum / (index + 1);
                }
                result.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = ema });
            }
            return result;
        }

        public static Dictionary<string, List<DataModel>> ParseToDMI(List<DataModel> sourceData, int period)
        {
            // Each directional movement list starts with 0, because the first bar has no previous
            // bar.
            List<double> plusDM = GetPlusDM(sourceData);
            List<double> minusDM = GetMinusDM(sourceData);
            // Edits plusDM and minusDM in place, so it has to run before they are smoothed.
            CheckPlusDMandMinusDM(plusDM, minusDM);
            List<double> tr = GetTR(sourceData);
            List<double> plusADM = GetPlusADM(plusDM, period);
            List<double> minusADM = GetMinusADM(minusDM, period);
            List<double> atr = GetATR(tr, period);
            List<double> plusDI = GetPlusDI(plusADM, atr);
            List<double> minusDI = GetMinusDI(minusADM, atr);
            // ADX smooths DX, including the zeros left before ATR has a full window.
            List<double> adx = GetADX(GetDX(plusDI, minusDI), period);
            return new Dictionary<string, List<DataModel>>()
            {
                [GlobalDefine.STYLE_DMI_PLUSDI] = ConvertToKDataForm(sourceData, plusDI),
                [GlobalDefine.STYLE_DMI_MINUSDI] = ConvertToKDataForm(sourceData, minusDI),
                [GlobalDefine.STYLE_DMI_ADX] = ConvertToKDataForm(sourceData, adx)
            };
        }

        public static List<DataModel> ParseToRSI(List<DataModel> sourceData, int period)
        {
            List<DataModel> result = new List<DataModel>();
            List<double> gains = new List<double>();
            List<double> losses = new List<double>();
            List<double> averageGains = new List<double>();
            List<double> averageLosses = new List<double>();
            List<double> relativeStrengths = new List<double>();
            // Needs at least one bar. The first bar has no change, so its RSI is NaN, and its
            // placeholder zeros keep every list aligned by index.
            result.Add(new DataModel() { TradingTime = sourceData[0].TradingTime, Value = double.NaN });
            gains.Add(0d);
            losses.Add(0d);
            averageGains.Add(0d);
            averageLosses.Add(0d);
            relativeStrengths.Add(0d);
            for (int index = 1; index < sourceData.Count; index++)
            {
                double change = (sourceData[index] as KDataModel).Close - (sourceData[index - 1] as KDataModel).Close;
                if (change >= 0d)
                {
                    gains.Add(change);
                    losses.Add(0d);
                }
                else
                {
                    gains.Add(0d);
                    losses.Add(Math.Abs(change));
                }
            }
            for (int index = 1; index < sourceData.Count; index++)
            {
                // Below the period, the average is the mean of the changes seen so far. The zero
                // placeholder at index 0 is multiplied by 0 at index 1. After that, the average
                // uses Wilder smoothing: with period 14, avg = (gain + prev * 13) / 14.
                if (index < period)
                {
                    averageGains.Add((gains[index] + averageGains[index - 1] * (index - 1)) / index);
                    averageLosses.Add((losses[index] + averageLosses[index - 1] * (index - 1)) / index);
                }
                else
                {
                    averageGains.Add((gains[index] + averageGains[index - 1] * (period - 1)) / period);
                    averageLosses.Add((losses[index] + averageLosses[index - 1] * (period - 1)) / period);
                }
                // When the average loss is 0 and the average gain is positive, the ratio is
                // infinity and RSI comes out as 100.
                relativeStrengths.Add(averageGains[index] / averageLosses[index]);
                result.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = 100d - 100d / (1d + relativeStrengths[index]) });
            }
            return result;
        }

        /// <summary>
        /// Needs at least period + 1 bars, because the padding loops read sourceData up to index
        /// period. The padded leading entries are 0, not NaN.
        /// </summary>
        public static Dictionary<string, List<DataModel>> ParseToSKD(List<DataModel> sourceData, int period, int sk, int sd)
        {
            Dictionary<string, List<DataModel>> result = new Dictionary<string, List<DataModel>>();
            List<DataModel> rsvList = new List<DataModel>();
            List<DataModel> skList = new List<DataModel>();
            List<DataModel> sdList = new List<DataModel>();
            for (int index = 0; index < period; index++)
            {
                rsvList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = 0d });
            }
            for (int index = period; index < sourceData.Count; index++)
            {
                double lowest = double.MaxValue;
                double highest = double.MinValue;
                // The window holds the period bars ending at index.
                for (int back = index; back > index - period; back--)
                {
                    KDataModel kData = sourceData[back] as KDataModel;
                    if (kData.Low < lowest)
                    {
                        lowest = kData.Low;
                    }
                    if (kData.High > highest)
                    {
                        highest = kData.High;
                    }
                }
                double rsv = 0d;
                // When the window is flat, RSV stays 0 so there is no division by zero.
                if (Math.Abs(highest - lowest) > 0d)
                {
                    rsv = ((sourceData[index] as KDataModel).Close - lowest) / (highest - lowest) * 100d;
                }
                rsvList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = rsv });
            }
            for (int index = 0; index < period + 1; index++)
            {
                skList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = 0d });
            }
            for (int index = period + 1; index < sourceData.Count; index++)
            {
                // Moves K a 1/sk step toward RSV. With sk 3, a previous value of 50 and an RSV of
                // 80, the result is 50 + 30 / 3 = 60.
                double skValue = skList[index - 1].Value + (rsvList[index].Value - skList[index - 1].Value) / sk;
                skList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = skValue });
            }
            for (int index = 0; index < period + 1; index++)
            {
                sdList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = 0d });
            }
            for (int index = period + 1; index < sourceData.Count; index++)
            {
                // D follows K the same way, with a 1/sd step.
                double sdValue = sdList[index - 1].Value + (skList[index].Value - sdList[index - 1].Value) / sd;
                sdList.Add(new DataModel() { TradingTime = sourceData[index].TradingTime, Value = sdValue });
            }
            result["SK"] = skList;
            result["SD"] = sdList;
            return result;
        }

        private static List<double> GetPlusDM(List<DataModel> dataList)
        {
            List<double> result = new List<double>();
            result.Add(0d);
            for (int index = 1; index < dataList.Count; index++)
            {
                double dm = (dataList[index] as KDataModel).High - (dataList[index - 1] as KDataModel).High;
                if (dm < 0d)
                {
                    dm = 0d;
                }
                result.Add(dm);
            }
            return result;
        }

        private static List<double> GetMinusDM(List<DataModel> dataList)
        {
            List<double> result = new List<double>();
            result.Add(0d);
            for (int index = 1; index < dataList.Count; index++)
            {
                double dm = (dataList[index - 1] as KDataModel).Low - (dataList[index] as KDataModel).Low;
                if (dm < 0d)
                {
                    dm = 0d;
                }
                result.Add(dm);
            }
            return result;
        }

        /// <summary>
        /// Keeps at most one of each pair: the direction that beats the other and is positive. The
        /// other is set to 0.
        /// </summary>
        private static void CheckPlusDMandMinusDM(List<double> plusDM, List<double> minusDM)
        {
            if (plusDM.Count != minusDM.Count)
            {
                throw new Exception("CheckPlusDMandMinusDM(): Exception plusDM.Count != minusDM.Count");
            }
            for (int index = 0; index < plusDM.Count; index++)
            {
                double plus = plusDM[index];
                double minus = minusDM[index];
                if (!(plus > minus) || !(plus > 0d))
                {
                    plusDM[index] = 0d;
                }
                if (!(plus < minus) || !(minus > 0d))
                {
                    minusDM[index] = 0d;
                }
            }
        }

        /// <summary>
        /// True range is the largest of high - low, |high - previous close| and |previous close -
        /// low|. On the first bar only high - low applies, because the other two are 0 there.
        /// </summary>
        private static List<double> GetTR(List<DataModel> dataList)
        {
            List<double> highLow = new List<double>();
            List<double> highPrevClose = new List<double>();
            List<double> prevCloseLow = new List<double>();
            List<double> result = new List<double>();
            for (int index = 0; index < dataList.Count; index++)
            {
                highLow.Add(Math.Abs((dataList[index] as KDataModel).High - (dataList[index] as KDataModel).Low));
            }
            highPrevClose.Add(0d);
            for (int index = 1; index < dataList.Count; index++)
            {
                highPrevClose.Add(Math.Abs((dataList[index] as KDataModel).High - (dataList[index - 1] as KDataModel).Close));
            }
            prevCloseLow.Add(0d);
            for (int index = 1; index < dataList.Count; index++)
            {
                prevCloseLow.Add(Math.Abs((dataList[index - 1] as KDataModel).Close - (dataList[index] as KDataModel).Low));
            }
            for (int index = 0; index < dataList.Count; index++)
            {
                result.Add(Math.Max(highLow[index], Math.Max(highPrevClose[index], prevCloseLow[index])));
            }
            return result;
        }

        private static List<double> GetPlusADM(List<double> plusDM, int period)
        {
            List<double> result = new List<double>();
            double sum = 0d;
            for (int index = 0; index < plusDM.Count; index++)
            {
                // This smoothing is shared with GetMinusADM, GetATR and GetADX. The first period -
                // 1 outputs are 0. Index period - 1 gets the plain mean of the first period
                // inputs. After that, each output is last + (x - last) / period.
                if (index < period - 1)
                {
                    sum += plusDM[index];
                    result.Add(0d);
                }
                else if (index == period - 1)
                {
                    sum += plusDM[index];
                    sum /= period;
                    result.Add(sum);
                }
                else
                {
                    double last = result.Last();
                    result.Add(last + (plusDM[index] - last) / period);
                }
            }
            return result;
        }

        private static List<double> GetMinusADM(List<double> minusDM, int period)
        {
            List<double> result = new List<double>();
            double sum = 0d;
            for (int index = 0; index < minusDM.Count; index++)
            {
                if (index < period - 1)
                {
                    sum += minusDM[index];
                    result.Add(0d);
                }
                else if (index == period - 1)
                {
                    sum += minusDM[index];
                    sum /= period;
                    result.Add(sum);
                }
                else
                {
                    double last = result.Last();
                    result.Add(last + (minusDM[index] - last) / period);
                }
            }
            return result;
        }

        private static List<double> GetATR(List<double> tr, int period)
        {
            List<double> result = new List<double>();
            double sum = 0d;
            for (int index = 0; index < tr.Count; index++)
            {
                if (index < period - 1)
                {
                    sum += tr[index];
                    result.Add(0d);
                }
                else if (index == period - 1)
                {
                    sum += tr[index];
                    sum /= period;
                    result.Add(sum);
                }
                else
                {
                    double last = result.Last();
                    result.Add(last + (tr[index] - last) / period);
                }
            }
            return result;
        }

        private static List<double> GetPlusDI(List<double> plusADM, List<double> atr)
        {
            if (plusADM.Count != atr.Count)
            {
                throw new Exception("+ADM Count and +ATR Count is inconsistent !");
            }
            List<double> result = new List<double>();
            for (int index = 0; index < plusADM.Count; index++)
            {
                // When ATR is 0, DI is 0. This covers the warm-up zeros and bars with no range.
                if (Math.Abs(atr[index]) > 0d)
                {
                    result.Add(plusADM[index] / atr[index] * 100d);
                }
                else
                {
                    result.Add(0d);
                }
            }
            return result;
        }

        private static List<double> GetMinusDI(List<double> minusADM, List<double> atr)
        {
            if (minusADM.Count != atr.Count)
            {
                throw new Exception("-ADM Count and -ATR Count is inconsistent !");
            }
            List<double> result = new List<double>();
            for (int index = 0; index < minusADM.Count; index++)
            {
                if (Math.Abs(atr[index]) > 0d)
                {
                    result.Add(minusADM[index] / atr[index] * 100d);
                }
                else
                {
                    result.Add(0d);
                }
            }
            return result;
        }

        /// <summary>
        /// Pairs each computed value with the source TradingTime at the same index. Throws when the
        /// lengths differ.
        /// </summary>
        private static List<DataModel> ConvertToKDataForm(List<DataModel> originalDataList, List<double> calculatedDataList)
        {
            if (originalDataList.Count != calculatedDataList.Count)
            {
                throw new Exception("ConvertToKDataForm(): Exception originalDataList.Count != calculatedDataList.Count");
            }
            List<DataModel> result = new List<DataModel>();
            for (int index = 0; index < originalDataList.Count; index++)
            {
                result.Add(new DataModel() { TradingTime = originalDataList[index].TradingTime, Value = calculatedDataList[index] });
            }
            return result;
        }

        private static List<double> GetDX(List<double> plusDI, List<double> minusDI)
        {
            List<double> result = new List<double>();
            if (plusDI.Count == minusDI.Count)
            {
                for (int index = 0; index < plusDI.Count; index++)
                {
                    // When both DIs are 0, DX is 0 instead of dividing by zero.
                    if (Math.Abs(plusDI[index] + minusDI[index]) > 0d)
                    {
                        result.Add(Math.Abs((plusDI[index] - minusDI[index]) / (plusDI[index] + minusDI[index]) * 100d));
                    }
                    else
                    {
                        result.Add(0d);
                    }
                }
            }
            return result;
        }

        private static List<double> GetADX(List<double> dx, int period)
        {
            List<double> result = new List<double>();
            double sum = 0d;
            for (int index = 0; index < dx.Count; index++)
            {
                if (index < period - 1)
                {
                    sum += dx[index];
                    result.Add(0d);
                }
                else if (index == period - 1)
                {
                    sum += dx[index];
                    sum /= period;
                    result.Add(sum);
                }
                else
                {
                    double last = result.Last();
                    result.Add(last + (dx[index] - last) / period);
                }
            }
            return result;
        }
    }
}
