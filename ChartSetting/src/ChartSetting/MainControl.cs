/*
 * Static hub for the chart-setting editor. It owns one quote connection, the three JSON documents
 * behind the time templates, and the exchange, security and product lists that the window shows.
 * Show connects on first use, loads the files, and then either pushes the cached exchange list to
 * the window or queries the quote service. The same query also runs when the service reports a
 * classification update while the exchange list is still empty. GetSymbolClassifications fills one
 * list level per call, chosen by which parameters are empty. The Get* string methods load the
 * files lazily and serialize them for other callers; once a loader has set its object, later calls
 * skip the file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using TCQuoteWrapperAPILib;

namespace ChartSetting
{
    public static class MainControl
    {        
        /// <summary>
        /// Null until Init runs; once set it is kept for the process, which is what makes Init
        /// return early. GetSymbolClassifications calls it without a null check, so a call made
        /// before Init throws inside its try, is logged and returns "".
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// The single open editor. The Closed handler resets it to null so the next Show builds a
        /// new window, and list refreshes are pushed only while it is non-null.
        /// </summary>
        public static MainWindow win = null;

        /// <summary>
        /// GetTimeTemplate concatenates the "templates" arrays of these two files, putting the
        /// default file's entries first.
        /// </summary>
        static string file_template_default = I4Framework.Prop.AppRootPath + "TimeTemplate_default.json";
        static string file_template = I4Framework.Prop.AppRootPath + "TimeTemplate.json";

        /// <summary>
        /// Its "products" array holds objects with "symbol" and "template" keys, which
        /// GetTimeTemplateProductBySymbol turns into a lookup table.
        /// </summary>
        static string file_setting = I4Framework.Prop.AppRootPath + "TimeTemplateSetting.json";

        static string user_setting_path = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Each JObject/JArray pair shares one array instance. After a load, the array is the very
        /// object stored under its "templates" or "products" key, so changes to the array show up
        /// when the JObject is serialized.
        /// </summary>
        public static JObject m_jobj_default = null;
        public static JArray m_jarray_default = null;

        public static JObject m_jobj = null;
        public static JArray m_jarray = null;

        public static JObject m_jobj_setting = null;
        public static JArray m_jarray_setting = null;

        /// <summary>
        /// Stays 0 until an App_VipApp answer arrives.
        /// </summary>
        static int m_bBDMode;
        public static event Action<int> OnBDModeChanged;

        /// <summary>
        /// Parallel lists: entry i of a code list belongs with entry i of its name list, so both
        /// lists are cleared, added to and inserted into together.
        /// </summary>
        public static List<string> list_exchange = new List<string>();
        public static List<string> list_exchange_name = new List<string>();

        public static List<string> list_security = new List<string>();
        public static List<string> list_security_name = new List<string>();

        public static List<string> list_product = new List<string>();
        public static List<string> list_product_name = new List<string>();

        public static int BDMode
        {
            get { return m_bBDMode; }
            private set
            {
                // Equal values return early, so subscribers hear only real changes; two answers of
                // "1" in a row raise the event once.
                if (m_bBDMode == value) return;
                m_bBDMode = value;
                OnBDModeChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Opens the editor (WidgetsContainer's "Chart Setting" menu entry). The quote connection is made on
        /// first use and the JSON files are loaded before the window reads them; an open window is
        /// brought to the front.
        /// </summary>
        public static void Show()
        {
            // Both calls return early after their first successful run, so repeated Show calls do
            // not reconnect or reread files.
            Init();
            ReadSettingFile();
            if (win == null)
            {
                win = new MainWindow();
                win.Owner = I4Framework.Prop.MainWindow;
                // The window is cleared on close so a later Show creates a new window instead of
                // activating a closed one.
                win.Closed += (s, e) => win = null;
                win.Show();
                // The exchange list outlives the window, so the service is queried only while the
                // list is still empty; otherwise the cached list is pushed directly.
                if (list_exchange.Count > 0)
                    win.SetExchangeList();
                else
                    GetSymbolClassifications("SYMSELECT");
            }
            win.Activate();
        }

        /// <summary>
        /// Creates the quote connection once and hooks the callbacks below.
        /// </summary>
        internal static void Init()
        {
            if (QuoteAPI != null)
                return;

            // The handlers are attached before Connect, so they are in place for any message the
            // connection produces.
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
        }

        /// <summary>
        /// The answer to "App_GetVipApp": a JSON object whose "BDMode" is "1" in BD mode.
        /// </summary>
        static void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                // Only this topic is read. The payload must parse to a JObject, and any BDMode
                // value other than "1", such as "0" or "2", gives mode 0. A parse exception is
                // logged and leaves BDMode unchanged.
                if (strTopic == "App_VipApp")
                {
                    JObject jObj = JsonConvert.DeserializeObject(strParam) as JObject;
                    if (jObj != null && jObj["BDMode"] != null)
                        BDMode = jObj["BDMode"].ToString() == "1" ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
        }

        static void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // On command message type 2 with code 1, it subscribes to App_VipApp before
                // publishing the request, so the reply reaches QuoteAPI_OnSetTopic on a topic
                // already subscribed.
                if (MsgType == 2 && MsgCode == 1)
                {
                    QuoteAPI.TopicSub("App_VipApp");
                    QuoteAPI.TopicPublish("App_GetVipApp", 0, "");
                    TCoreAPI.Logger.Debug("ChartSetting.MainControl", "TopicSub App_VipApp");
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
        }

        static void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // Updates are ignored once exchanges are listed; the first update that finds the list
            // empty runs the top-level query.
            if (list_exchange.Count > 0)
                return;

            GetSymbolClassifications("SYMSELECT");
        }

        /// <summary>
        /// The first empty parameter sets the depth. With param2 empty it fills the exchanges; with
        /// param3 empty, the securities of param2; with param4 empty, the products of param3.
        /// Deeper calls only return the raw reply. Replies are '|'-separated "code,name" entries. A
        /// non-empty param6 is joined to param5 with a dot. The raw reply is always returned, or ""
        /// if anything throws.
        /// </summary>
        public static string GetSymbolClassifications(string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "", string param6 = "")
        {
            string strCode = "";
            try
            {
                if (string.IsNullOrEmpty(param6))
                {
                    strCode = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                }
                else
                {
                    strCode = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5 + "." + param6);
                }

                if (param2 == "")
                {
                    list_exchange.Clear();
                    list_exchange_name.Clear();

                    string[] strCodeArray = strCode.Split('|');
                    foreach (string exchangeCode in strCodeArray)
                    {
                        string[] strCodeArray2 = exchangeCode.Split(',');
                        string exchange = strCodeArray2[0];
                        string exchange_name = strCodeArray2[1];

                        // This probe has an empty param3, so it runs the security branch. Each
                        // exchange therefore clears and refills list_security and, with a window
                        // open, calls SetSecurityList; after the loop those lists hold the last
                        // probed exchange's entries.
                        string strCode2 = GetSymbolClassifications(param1, exchange);
                        // An exchange is kept when its reply contains Stock, Options or Futures
                        // anywhere in the text. Its display name is "code name", such as "X Name"
                        // for the entry "X,Name".
                        if (strCode2.Contains("Stock") || strCode2.Contains("Options") || strCode2.Contains("Futures"))
                        {
                            list_exchange.Add(exchange);
                            list_exchange_name.Add(exchange+" "+ exchange_name);
                        }
                    }

                    if (win != null)
                        win.SetExchangeList();
                }
                else if (param3 == "")
                {
                    list_security.Clear();
                    list_security_name.Clear();

                    string[] strCodeArray = strCode.Split('|');
                    foreach (string securityCode in strCodeArray)
                    {
                        string[] strCodeArray2 = securityCode.Split(',');
                        string security = strCodeArray2[0];
                        string security_name = strCodeArray2[1];
                        // SynU entries are dropped from the security lists.
                        if (security == "SynU")
                            continue;

                        list_security.Add(security);
                        list_security_name.Add(security_name);
                    }

                    if (win != null)
                        win.SetSecurityList();
                }
                else if (param4 == "")
                {
                    list_product.Clear();
                    list_product_name.Clear();

                    string[] strCodeArray = strCode.Split('|');
                    foreach (string securityCode in strCodeArray)
                    {
                        string[] strCodeArray2 = securityCode.Split(',');
                        string product = strCodeArray2[0];
                        string product_name = strCodeArray2[1];
                        // Codes starting with TC.S. are listed as they are, and their display name
                        // becomes the fourth dot segment; for example, TC.S.X.ABC is shown as ABC.
                        if (product.StartsWith("TC.S."))
                        {
                            product_name = product.Split('.')[3];

                            list_product.Add(product);
                            list_product_name.Add(product_name);
                        }
                        else
                        {
                            // This takes the first code in the product's own reply. Only the
                            // Options branch uses it, as the fifth argument of its query.
                            string strCode2 = GetSymbolClassifications(param1, param2, param3, product).Split('|')[0].Split(',')[0];

                            if (param3 == "Futures")
                            {
                                // The first code of the product's reply is cut to its first four
                                // dot segments, so A.B.C.D.E is stored as A.B.C.D. A code with
                                // fewer than four segments makes the indexing throw, and the
                                // exception is logged.
                                string product2 = GetSymbolClassifications(param1, param2, param3, product).Split('|')[0].Split(',')[0];
                                var sp = product2.Split('.');
                                product2 = sp[0] + "." + sp[1] + "." + sp[2] + "." + sp[3];
                                list_product.Add(product2);
                                list_product_name.Add(product_name);
                            }
                            else if (param3 == "Options")
                            {
                                // With strCode2 and "Call" passed, the fifth argument becomes
                                // "strCode2.Call". The first returned code is then cut to four
                                // segments in the same way as for Futures.
                                string product2 = GetSymbolClassifications(param1, param2, param3, product, strCode2, "Call").Split('|')[0].Split(',')[0];
                                var sp = product2.Split('.');
                                product2 = sp[0] + "." + sp[1] + "." + sp[2] + "." + sp[3];

                                list_product.Add(product2);
                                list_product_name.Add(product_name);
                            }
                        }
                    }

                    // A row made of the first product's three-segment prefix and the
                    // ChartSetting.All resource text is inserted at index 0; for A.B.C.D that row
                    // is A.B.C. GetTimeTemplateProductBySymbol falls back to keys of this
                    // three-segment form.
                    if (list_product.Count > 0)
                    {
                        var split = list_product[0].Split('.');
                        list_product.Insert(0, split[0] + "." + split[1] + "." + split[2]);
                        list_product_name.Insert(0, I4Framework.Func.GetResource("ChartSetting.All", "全部").ToString());
                    }


                    if (win != null)
                        win.SetProductList();
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
            return strCode;
        }

        /// <summary>
        /// The loaders run in a fixed order (defaults, user templates, product settings), and each
        /// does nothing once its object exists.
        /// </summary>
        static void ReadSettingFile()
        {
            LoadTemplateList_default();
            LoadTemplateList();
            LoadProductSetting();
        }

        /// <summary>
        /// A missing file, JSON that will not parse, or a root that is not an object leaves a new
        /// object with an empty "templates" array. If the read itself throws, both fields stay null
        /// and the next call tries again.
        /// </summary>
        static void LoadTemplateList_default()
        {
            try
            {
                if (m_jobj_default != null)
                    return;

                if (System.IO.File.Exists(file_template_default))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(file_template_default))
                    {
                        string strJson = sr.ReadToEnd();
                        // Parse errors are swallowed so that bad JSON falls through to the
                        // empty-default path below.
                        try
                        {
                            JObject json = JsonConvert.DeserializeObject(strJson) as JObject;
                            if (json != null) m_jobj_default = json;
                        }
                        catch
                        {
                        }
                        sr.Close();
                    }
                }

                if (m_jobj_default != null)
                {
                    if (m_jobj_default["templates"] != null)
                        m_jarray_default = m_jobj_default["templates"] as JArray;
                }
                else
                {
                    m_jobj_default = new JObject();
                    m_jarray_default = new JArray();
                    m_jobj_default["templates"] = m_jarray_default;
                }

                // This also covers a "templates" value that is not an array: the value is replaced
                // by an empty array, and the old value is discarded.
                if (m_jarray_default == null)
                {
                    m_jarray_default = new JArray();
                    m_jobj_default["templates"] = m_jarray_default;
                }


            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
        }

        /// <summary>
        /// Same steps as LoadTemplateList_default, applied to file_template and filling m_jobj and
        /// m_jarray.
        /// </summary>
        static void LoadTemplateList()
        {
            try
            {
                if (m_jobj != null)
                    return;

                if (System.IO.File.Exists(file_template))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(file_template))
                    {
                        string strJson = sr.ReadToEnd();
                        try
                        {
                            JObject json = JsonConvert.DeserializeObject(strJson) as JObject;
                            if (json != null) m_jobj = json;
                        }
                        catch
                        {
                        }
                        sr.Close();
                    }
                }

                if (m_jobj != null)
                {
                    if (m_jobj["templates"] != null)
                        m_jarray = m_jobj["templates"] as JArray;
                }
                else
                {
                    m_jobj = new JObject();
                    m_jarray = new JArray();
                    m_jobj["templates"] = m_jarray;
                }

                if (m_jarray == null)
                {
                    m_jarray = new JArray();
                    m_jobj["templates"] = m_jarray;
                }


            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
        }

        /// <summary>
        /// Same load pattern for the product setting file, keyed on "products" instead of
        /// "templates".
        /// </summary>
        static void LoadProductSetting()
        {
            try
            {
                if (m_jobj_setting != null)
                    return;

                if (System.IO.File.Exists(file_setting))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(file_setting))
                    {
                        string strJson = sr.ReadToEnd();
                        try
                        {
                            JObject json = JsonConvert.DeserializeObject(strJson) as JObject;
                            if (json != null) m_jobj_setting = json;
                        }
                        catch
                        {
                        }
                        sr.Close();
                    }
                }

                if (m_jobj_setting != null)
                {
                    if (m_jobj_setting["products"] != null)
                        m_jarray_setting = m_jobj_setting["products"] as JArray;
                }
                else
                {
                    m_jobj_setting = new JObject();
                    m_jarray_setting = new JArray();
                    m_jobj_setting["products"] = m_jarray_setting;
                }

                if (m_jarray_setting == null)
                {
                    m_jarray_setting = new JArray();
                    m_jobj_setting["products"] = m_jarray_setting;
                }


            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
        }

        /// <summary>
        /// Two defaults and one user template give a three-element "templates" array in that order,
        /// serialized compactly. An entry that is not a JSON object makes the foreach cast throw,
        /// so the method returns "".
        /// </summary>
        public static string GetTimeTemplate()
        {
            string str = "";
            try
            {
                LoadTemplateList_default();
                LoadTemplateList();
                LoadProductSetting();

                JObject jobj = new JObject();
                JArray jarray = new JArray();

                if (m_jarray_default != null)
                {
                    foreach (JObject o in m_jarray_default)
                    {
                        jarray.Add(o);
                    }
                }
                if(m_jarray != null)
                {
                    foreach (JObject o in m_jarray)
                    {
                        jarray.Add(o);
                    }
                }

                jobj["templates"] = jarray;

                str = jobj.ToString(Formatting.None, null);
            }
            catch(Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
            return str;
        }
        /// <summary>
        /// Returns "" only when loading left m_jobj_setting null. A missing file yields
        /// {"products":[]}.
        /// </summary>
        public static string GetTimeTemplateProduct()
        {
            string str = "";
            try
            {
                LoadTemplateList_default();
                LoadTemplateList();
                LoadProductSetting();
 
                if (m_jobj_setting!=null)
                {
                    str = m_jobj_setting.ToString(Formatting.None, null);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
            return str;
        }

        /// <summary>
        /// If the same symbol appears more than once, the later entry wins, and a missing key maps
        /// to "". A symbol with four or more dot segments is tried on its first four and then its
        /// first three, so A.B.C.D.E tries A.B.C.D, then A.B.C. With exactly three segments only
        /// that key is tried, and fewer segments return "". A null symbol throws in Split and gives
        /// "".
        /// </summary>
        public static string GetTimeTemplateProductBySymbol(string symbol)
        {
            string str = "";
            try
            {
                LoadTemplateList_default();
                LoadTemplateList();
                LoadProductSetting();

                Dictionary<string, string> dic_product = new Dictionary<string, string>();

                if (m_jarray_setting != null)
                {
                    foreach (JObject o in m_jarray_setting)
                    {
                        string tmp_pro = ""; string tmp_template = "";
                        if (o["symbol"] != null)
                        {
                            tmp_pro = o["symbol"].ToString();
                        }
                        if (o["template"] != null)
                        {
                            tmp_template = o["template"].ToString();
                        }

                        // The indexer is used instead of Add, so a duplicate symbol overwrites the
                        // earlier entry instead of throwing.
                        dic_product[tmp_pro] = tmp_template;
                    }
                }

                var arry = symbol.Split('.');
                if(arry.Length>3)
                {
                    string productKey = arry[0] + "." + arry[1] + "." + arry[2]+"."+ arry[3];
                    if(dic_product.ContainsKey(productKey))
                    {
                        str = dic_product[productKey];
                    }
                    else
                    {
                        productKey = arry[0] + "." + arry[1] + "." + arry[2];
                        if (dic_product.ContainsKey(productKey))
                        {
                            str = dic_product[productKey];
                        }
                    }
                }
                else if (arry.Length > 2)
                {
                    string productKey = arry[0] + "." + arry[1] + "." + arry[2];
                    if (dic_product.ContainsKey(productKey))
                    {
                        str = dic_product[productKey];
                    }

                }

            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception("ChartSetting.MainControl", ex);
            }
            return str;
        }

        public static bool GetFilterIvOut()
        {
            bool ret = false;
            // The default is "False", and any stored text that bool.TryParse rejects also ends in
            // false.
            if (bool.TryParse(TCoreAPI.Util.ReadString("ChartSetting", "FilterIVOut", false.ToString(), user_setting_path, "utf-8", 1024), out ret))
            {
                return ret;
            }

            return false;
        }
    }
}
