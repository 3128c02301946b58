/*
 * Base class for technical indicator series. It keeps three static dictionaries keyed by the
 * instance itself, each behind its own ReaderWriterLockSlim: user parameters such as Interval,
 * intermediate values per bar keyed by the bar's Guid, and intermediate values per instance. The
 * setters create inner dictionaries lazily. The getters return decimal.MinValue for a missing
 * entry, and their errors are logged rather than thrown. SetParameter reports real changes through
 * OnParameterChanged on a pool thread, and that handler refreshes the series name shown with the
 * interval. Factory maps an indicator type to its subclass, and the parameters can be saved and
 * restored as a JSON dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.Model.ChartSeries;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 技术指标渲染序列基类
    /// </summary>
    public abstract class IndicatorRenderSeriesViewModelWapperBase : RenderableSeriesViewModelWapperBase
    {
        #region private property

        /// <summary>
        /// 参数类型设置是否完成
        /// </summary>
        private bool isSettedIndicatorType;

        /// <summary>
        /// 指标类型
        /// </summary>
        protected IndicatorTypeEnum indicatorType;

        /// <summary>
        /// 全局计算过程参数锁
        /// </summary>
        private static readonly ReaderWriterLockSlim calculationGobalReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 全局计算过程参数
        /// </summary>
        private static readonly Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<CalculationParameterTypeEnum, decimal>> calculationGobalParametersDictionary =
            new Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<CalculationParameterTypeEnum, decimal>>();

        /// <summary>
        /// 计算过程参数锁
        /// </summary>
        private static readonly ReaderWriterLockSlim calculationReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 每根K线的计算过程参数
        /// </summary>
        private static readonly Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<Guid, Dictionary<CalculationParameterTypeEnum, decimal>>> calculationParametersDictionary =
            new Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<Guid, Dictionary<CalculationParameterTypeEnum, decimal>>>();

        /// <summary>
        /// 参数锁
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 指标参数
        /// </summary>
        private static readonly Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<ParameterTypeEnum, decimal>> parametersDictionary =
            new Dictionary<IndicatorRenderSeriesViewModelWapperBase, Dictionary<ParameterTypeEnum, decimal>>();

        #endregion

        #region protected method

        /// <summary>
        /// Subclasses set their colours and default parameters here; RestoreDefaultStyleExecute
        /// calls it before the base restore.
        /// </summary>
        protected abstract void ResetStyle();

        /// <summary>
        /// 返回渲染系列数据
        /// </summary>
        /// <returns></returns>
        public abstract IRenderableSeriesViewModel[] GetRenderableSeriesViewModels();

        /// <summary>
        /// 获取风格配置
        /// </summary>
        /// <returns></returns>
        public abstract string GetColorsSetting();

        /// <summary>
        /// 设置配色方案
        /// </summary>
        /// <param name="setting"></param>
        public abstract void SetColorsSetting(string setting);

        /// <summary>
        /// 设置计算过程仿数
        /// </summary>
        /// <param name="kData"></param>
        /// <param name="parameterType"></param>
        /// <param name="value"></param>
        protected void SetCalculationParameter(KData kData, CalculationParameterTypeEnum parameterType, decimal value)
        {
            // Exceptions are logged and swallowed; the finally block exits only if the lock is
            // actually held, so a failure on entry does not cause a second exception on exit.
            try
            {
                calculationReaderWriterLockSlim.EnterWriteLock();

                // The outer key is the instance, so all indicators share one static dictionary
                // without mixing their entries.
                if (!calculationParametersDictionary.ContainsKey(this))
                {
                    //如果是第一次则添加
                    calculationParametersDictionary.Add(this, new Dictionary<Guid, Dictionary<CalculationParameterTypeEnum, decimal>>());
                }

                // Per-bar entries are keyed by the bar's Guid, so two KData objects with the same
                // Guid share one set of values.
                if (!calculationParametersDictionary[this].ContainsKey(kData.Guid))
                {
                    calculationParametersDictionary[this].Add(kData.Guid, new Dictionary<CalculationParameterTypeEnum, decimal>());
                }

                // Recomputing a bar overwrites its earlier value instead of failing on a duplicate
                // key.
                if (calculationParametersDictionary[this][kData.Guid].ContainsKey(parameterType))
                {
                    calculationParametersDictionary[this][kData.Guid][parameterType] = value;
                }
                else
                {
                    calculationParametersDictionary[this][kData.Guid].Add(parameterType, value);
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " SetCalculationParameter() Error. parameterType = " +
                    parameterType.ToString() + "value = " + value + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (calculationReaderWriterLockSlim.IsWriteLockHeld) calculationReaderWriterLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取计算过程参数
        /// </summary>
        /// <param name="kData"></param>
        /// <param name="parameterType"></param>
        protected decimal GetCalculationParameter(KData kData, CalculationParameterTypeEnum parameterType)
        {
            try
            {
                calculationReaderWriterLockSlim.EnterReadLock();
                
                // A missing level at any depth (instance, bar or parameter) falls through to the
                // decimal.MinValue sentinel.
                if (calculationParametersDictionary.ContainsKey(this) && 
                    calculationParametersDictionary[this].ContainsKey(kData.Guid) &&
                    calculationParametersDictionary[this][kData.Guid].ContainsKey(parameterType))
                {
                    return calculationParametersDictionary[this][kData.Guid][parameterType];
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " GetCalculationParameter() Error. parameterType = " +
                     parameterType.ToString() + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (calculationReaderWriterLockSlim.IsReadLockHeld) calculationReaderWriterLockSlim.ExitReadLock();
            }

            // decimal.MinValue means "not stored", so a stored value equal to decimal.MinValue
            // cannot be told apart from a missing one.
            return decimal.MinValue;
        }

        /// <summary>
        /// 设置计算过程仿数
        /// </summary>
        /// <param name="parameterType"></param>
        /// <param name="value"></param>
        protected void SetCalculationParameter(CalculationParameterTypeEnum parameterType, decimal value)
        {
            // Same pattern as the per-bar setter, but the values belong to the instance as a whole
            // and use a separate lock and dictionary.
            try
            {
                calculationGobalReaderWriterLockSlim.EnterWriteLock();

                if (!calculationGobalParametersDictionary.ContainsKey(this))
                {
                    //如果是第一次则添加
                    calculationGobalParametersDictionary.Add(this, new Dictionary<CalculationParameterTypeEnum, decimal>());
                }

                if (calculationGobalParametersDictionary[this].ContainsKey(parameterType))
                {
                    calculationGobalParametersDictionary[this][parameterType] = value;
                }
                else
                {
                    calculationGobalParametersDictionary[this].Add(parameterType, value);
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " Gobal SetCalculationParameter() Error. parameterType = " +
                  parameterType.ToString() + "value = " + value + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (calculationGobalReaderWriterLockSlim.IsWriteLockHeld) calculationGobalReaderWriterLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取计算过程参数
        /// </summary>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        protected decimal GetCalculationParameter(CalculationParameterTypeEnum parameterType)
        {
            try
            {
                calculationGobalReaderWriterLockSlim.EnterReadLock();

                // Both levels must exist; otherwise the method returns decimal.MinValue like the
                // per-bar getter.
                if (calculationGobalParametersDictionary.ContainsKey(this) &&
                    calculationGobalParametersDictionary[this].ContainsKey(parameterType))
                {
                    return calculationGobalParametersDictionary[this][parameterType];
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " Gobal GetCalculationParameter() Error. parameterType = " +
                      parameterType.ToString() + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (calculationGobalReaderWriterLockSlim.IsReadLockHeld) calculationGobalReaderWriterLockSlim.ExitReadLock();
            }

            return decimal.MinValue;
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        public void ClearCalculationParameters()
        {
            // Only the inner dictionaries are emptied; the instance keys stay, and the two locks
            // are taken one after the other, never nested.
            calculationReaderWriterLockSlim.EnterWriteLock();
            if (calculationParametersDictionary.ContainsKey(this))
            {
                calculationParametersDictionary[this].Clear();
            }
            calculationReaderWriterLockSlim.ExitWriteLock();

            calculationGobalReaderWriterLockSlim.EnterWriteLock();
            if (calculationGobalParametersDictionary.ContainsKey(this))
            {
                calculationGobalParametersDictionary[this].Clear();
            }
            calculationGobalReaderWriterLockSlim.ExitWriteLock();
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="parameterType"></param>
        /// <returns>成功设置后会返回true</returns>
        public bool SetParameter(ParameterTypeEnum parameterType, decimal value)
        {
            // modify becomes true only when the key is new or its value differs, e.g. setting
            // Interval to 5 twice returns true then false.
            bool modify = false;
            try
            {
                readerWriterLockSlim.EnterWriteLock();

                if (!parametersDictionary.ContainsKey(this))
                {
                    //如果是第一次则添加
                    parametersDictionary.Add(this, new Dictionary<ParameterTypeEnum, decimal>());
                }

                if (parametersDictionary[this].ContainsKey(parameterType))
                {
                    //非第一次，要先判断值是否发生变化
                    if (parametersDictionary[this][parameterType] != value)
                    {
                        parametersDictionary[this][parameterType] = value;
                        modify = true;
                    }
                }
                else
                {
                    //第一次才添加
                    parametersDictionary[this].Add(parameterType, value);
                    modify = true;
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " SetParameter() Error. parameterType = " + 
                    parameterType.ToString() + "value = " + value + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld) readerWriterLockSlim.ExitWriteLock();
            }

            // The handler runs on a pool thread after the write lock is released, so it can read
            // parameters again without re-entering the lock on the same thread; it may run after
            // this method has returned.
            Task.Run(
                () =>
                {
                    if (modify)
                    {
                        OnParameterChanged(parameterType);
                    }
                });

            // The return value reports whether the value changed, not whether the change handler
            // has already run.
            return modify;
        }

        /// <summary>
        /// 返回参数，没有则返回Decimal.MinValue
        /// </summary>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        public decimal GetParameter(ParameterTypeEnum parameterType)
        {
            try
            {
                // Callers such as the indicator formulas cast the result directly, so a parameter
                // that was never set comes back as decimal.MinValue.
                readerWriterLockSlim.EnterReadLock();

                if (parametersDictionary.ContainsKey(this) && parametersDictionary[this].ContainsKey(parameterType))
                {
                    return parametersDictionary[this][parameterType];
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " GetParameter() Error. parameterType = " +
                     parameterType.ToString() + "exception = " + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld) readerWriterLockSlim.ExitReadLock();
            }

            return decimal.MinValue;
        }

        /// <summary>
        /// 返回参数名列表，没有则null
        /// </summary>
        /// <returns></returns>
        public List<ParameterTypeEnum> GetParameters()
        {
            // Returns null when this instance has never stored a parameter, otherwise a copied
            // list of the keys taken under the read lock.
            try
            {
                readerWriterLockSlim.EnterReadLock();

                if (parametersDictionary.ContainsKey(this) && parametersDictionary[this] != null)
                {
                    return parametersDictionary[this].Keys.ToList();
                }
            }
            catch (Exception e)
            {
                TechnologyChartModule.Logger.Error(GetType().Name + " GetParameterDictionary() Error. exception = " +
                     Environment.NewLine + e.StackTrace);
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld) readerWriterLockSlim.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// 参数改变处理
        /// </summary>
        /// <param name="parameterType"></param>
        protected virtual void OnParameterChanged(ParameterTypeEnum parameterType)
        {
            //如果改变的参数是区间，则要改变指示器显示的名称
            if (parameterType == ParameterTypeEnum.Interval)
            {
                // With Interval 10 the displayed name becomes the localized indicator name
                // followed by "(10)".
                SeriesName = GetSeriesName(IndicatorType);
            }
        }

        #endregion

        #region public property

        /// <summary>
        /// 指标类型
        /// </summary>
        public IndicatorTypeEnum IndicatorType
        {
            get { return indicatorType; }
            set
            {
                // The type can be set only once; later assignments are ignored, and the first one
                // also fills SeriesName from the current parameters.
                if (isSettedIndicatorType) return;
                isSettedIndicatorType = true;
                indicatorType = value;
                SeriesName = GetSeriesName(IndicatorType);
                RaisePropertyChanged("IndicatorType");
            }
        }

        #endregion

        protected IndicatorRenderSeriesViewModelWapperBase(
            ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, 
            ObservableCollection<IAxisViewModel> yaxisViewModels)
            : base(renderableSeriesViewModels, yaxisViewModels)
        {
        }

        /// <summary>
        /// 指标模型包装对象工厂
        /// </summary>
        /// <param name="renderableSeriesViewModels"></param>
        /// <param name="indicatorType"></param>
        /// <returns></returns>
        public static IndicatorRenderSeriesViewModelWapperBase Factory(
            ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels,
            ObservableCollection<IAxisViewModel> yaxisViewModel, IndicatorTypeEnum indicatorType,
            IKDataMaker kDataProvider)
        {
            // Each supported type creates its own subclass with the same series and axis
            // collections.
            IndicatorRenderSeriesViewModelWapperBase indicatorRenderSeriesViewModelWapperBase = null;
            switch (indicatorType)
            {
                //均价线
                case IndicatorTypeEnum.Avg_Price:
                    indicatorRenderSeriesViewModelWapperBase = new AvgPriceIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;
                //均量线
                case IndicatorTypeEnum.Avg_Volume:
                    indicatorRenderSeriesViewModelWapperBase = new AvgVolumeIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //加权移动平均收价
                case IndicatorTypeEnum.WMA_Price:
                    indicatorRenderSeriesViewModelWapperBase = new WmaPriceIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;
                //加权移动平均量线
                case IndicatorTypeEnum.WMA_Volume:
                    indicatorRenderSeriesViewModelWapperBase = new WmaVolumeIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //简单移动平均收价
                case IndicatorTypeEnum.SMA_Price:
                    indicatorRenderSeriesViewModelWapperBase = new SmaPriceIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;
                //简单移动平均量价
                case IndicatorTypeEnum.SMA_Volume:
                    indicatorRenderSeriesViewModelWapperBase = new SmaVolumeIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //EMA指数加权收盘价
                case IndicatorTypeEnum.EMA_Price:
                    indicatorRenderSeriesViewModelWapperBase = new EmaPriceIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;
                //EMA指数加权成交量
                case IndicatorTypeEnum.EMA_Volume:
                    indicatorRenderSeriesViewModelWapperBase = new EmaVolumeIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //SAR抛物线转向
                case IndicatorTypeEnum.SAR:
                    indicatorRenderSeriesViewModelWapperBase = new SarPriceIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //布林线
                case IndicatorTypeEnum.Bollinger:
                    indicatorRenderSeriesViewModelWapperBase = new BollingerIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                //总成交量
                case IndicatorTypeEnum.Volume:
                    indicatorRenderSeriesViewModelWapperBase = new VolumeIndicatorRenderSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModel);
                    break;

                // A type without a case throws NotSupportedException, so the null check below
                // never sees null from this switch.
                default:
                    throw new NotSupportedException("IndicatorTypeEnum." + indicatorType.ToString());
            }

            if (indicatorRenderSeriesViewModelWapperBase != null)
                indicatorRenderSeriesViewModelWapperBase.SetKDataMaker(kDataProvider);

            return indicatorRenderSeriesViewModelWapperBase;
        }

        #region protected method

        protected override void ClearDataSeries()
        {
            // Clearing the data also wipes the per-bar and per-instance intermediates, so a later
            // computation starts fresh, e.g. the EMA re-seeds from its first bar.
            this.ClearCalculationParameters();
        }

        protected virtual string GetSeriesName(IndicatorTypeEnum indicatorType)
        {
            //如果没有间隔参数则不显示间隔
            if (GetParameter(ParameterTypeEnum.Interval) == decimal.MinValue)
            {
                return GetName(indicatorType);
            }
            else
            {
                return GetName(indicatorType) + "(" + GetParameter(ParameterTypeEnum.Interval).ToString() + ")";
            }
        }

        /// <summary>
        /// 获取指标显示。用于界面显示：例如SMA (5)
        /// </summary>
        /// <param name="indicatorType"></param>
        /// <returns></returns>
        protected string GetName(IndicatorTypeEnum indicatorType)
        {
            // The lookup key is the enum type's full name, a dot, and the member name; unknown
            // keys depend on LanguageSupport's behaviour.
            return TechnologyChartModule.LanguageSupport.GetString(typeof(IndicatorTypeEnum).FullName + "." + indicatorType.ToString());
        }

        /// <summary>
        /// 获取参数显示。用于界面显示：例如间隔
        /// </summary>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        public string GetName(ParameterTypeEnum parameterType)
        {
            return TechnologyChartModule.LanguageSupport.GetString(typeof(ParameterTypeEnum).FullName + "." + parameterType.ToString());
        }

        protected override void RestoreDefaultStyleExecute()
        {
            // Default styles and parameters are applied before the base restore runs.
            ResetStyle();

            base.RestoreDefaultStyleExecute();
        }

        protected override void DoRelease()
        {
            // Removes this instance's per-bar cache and its parameters from the static
            // dictionaries, each under its own write lock.
            calculationReaderWriterLockSlim.EnterWriteLock();
            if (calculationParametersDictionary.ContainsKey(this))
            {
                calculationParametersDictionary.Remove(this);
            }
            calculationReaderWriterLockSlim.ExitWriteLock();

            readerWriterLockSlim.EnterWriteLock();
            if(parametersDictionary.ContainsKey(this))
            {
                parametersDictionary.Remove(this);
            }
            readerWriterLockSlim.ExitWriteLock();
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        public override string GetParametersSetting()
        {
            var parameterTypeList = GetParameters();

            // An indicator with no parameters saves an empty string rather than an empty JSON
            // object.
            if (parameterTypeList == null || parameterTypeList.Count == 0) return string.Empty;

            Dictionary<ParameterTypeEnum, decimal> parameterDic = new Dictionary<ParameterTypeEnum, decimal>();

            foreach (var parameterType in parameterTypeList)
            {
                // Each value is read under a separate read lock, so the snapshot is taken one key
                // at a time.
                parameterDic.Add(parameterType, GetParameter(parameterType));
            }

            // The result is a JSON dictionary from parameter type to value, the same form
            // SetParametersSetting reads back.
            return Utility.SerializableToJson(parameterDic);
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="setting"></param>
        public override void SetParametersSetting(string setting)
        {
            // A null or empty setting leaves the current parameters unchanged.
            if (!string.IsNullOrEmpty(setting))
            {
                try
                {
                    var parameterDic = Utility.DeserializableFromJson<Dictionary<ParameterTypeEnum, decimal>>(setting);
                    foreach (var kValuePair in parameterDic)
                    {
                        // Each entry goes through SetParameter, so only values that actually
                        // change raise OnParameterChanged and update the name.
                        this.SetParameter(kValuePair.Key, kValuePair.Value);
                    }
                }
                catch (Exception)
                {
                    // A setting that fails to parse is logged at debug level and otherwise
                    // ignored.
                    TechnologyChartModule.Logger.Debug("IndicatorRenderSeriesViewModelWapperBase SetSetting() Json parse fail. setting = " + setting);
                }
            }
        }

        #endregion
    }
}
