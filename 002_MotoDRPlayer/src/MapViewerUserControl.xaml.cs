/*
 * Hosts a WebView2 map page that plots recorded GPS positions. navigateStart checks for the
 * WebView2 runtime, picks a Japanese or English local HTML page and starts the browser. When
 * navigation completes, a JsToCs object is exposed to the page and the page is marked ready.
 * MapUpdate is then called with a record index: it converts the stored degree-minute coordinates
 * to decimal degrees, can correct jumps of 10 km or more against neighbouring records, and on the
 * UI thread shows the values and calls the page's toGps or toGpsNonPoly through CS2JS. Key presses
 * inside the page come back through JsToCs.KeyDown and are forwarded to the main window, and a
 * bundled installer can be run when the runtime is missing, after which loading starts again.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using Windows.Networking.Connectivity;
using System.Globalization;

using System.Diagnostics;


namespace  Moto_DR_Player
{
    /// <summary>
    /// MapViewerUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MapViewerUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only by JsToCs.CSFunc after navigation completes, and reset by every constructor
        /// call. Because it is static it is shared by all instances. MapUpdate and
        /// UserControl_SizeChanged leave the page alone until it is true.
        /// </summary>
        private static bool   javaScriptReady;

        /// <summary>
        /// Handed to the page script as host object "class" once navigation completes; it holds a
        /// back reference to this control.
        /// </summary>
        JsToCs CsClass = new JsToCs();
        /// <summary>
        /// Filled by MapUpdate before fixGPSNoise and checkNoise run, since those read and
        /// overwrite entries of its GPS array.
        /// </summary>
        private GPS_SENSOR_DATA  m_GPS_SENSOR_DATA;
        /// <summary>
        /// Last seen internet state, starting as true; ReconnectCheck raises EDR_Map_Refresh only
        /// when it changes from false to true.
        /// </summary>
        static bool Connection = true;
        #region  // EDR_Map Close Event //
        public event EventHandler EDR_Map_Close;
        #endregion
        /// <summary>
        /// Raised on the UI thread by ReconnectCheck when the connection comes back.
        /// </summary>
        public event EventHandler EDR_Map_Refresh;

        #region // EDR_Screen DPI //
        /// <summary>
        /// Registered under the name "screenDPI" with a default of 96.0, the same base that
        /// update_webview_canvas_size divides by; the change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty screenDPIProperty = DependencyProperty.Register(
            "screenDPI",
            typeof(double),
            typeof(MapViewerUserControl),
            new PropertyMetadata(
                96.0,   
                new PropertyChangedCallback(OnscreenDPIChanged)
            )
        );

        public double EDRscreenDPI
        {
            get { return (double)GetValue(screenDPIProperty); }
            set { SetValue(screenDPIProperty, value);}
        }

        private static void OnscreenDPIChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e
        )
        {
            // Edに表示先のDPIが変更されました
        }
        #endregion

        #region  // MouseEnter //
        public bool MouseEnterFlg;
        /// <summary>
        /// One-shot flag: when set, the next MapUpdate sends toGpsNonPoly instead of toGps and
        /// clears the flag. Reset and MapResetPos also clear it.
        /// </summary>
        public bool NextNonPoly;
        #endregion

        /// <summary>
        /// Resetting the static ready flag here means a new instance makes every instance wait for
        /// the next completed navigation.
        /// </summary>
        public MapViewerUserControl()
        {
            // initialize java script ready
            javaScriptReady = false;
            MouseEnterFlg = false; 

            InitializeComponent();

            // Stays hidden until MapUpdate finds the runtime installed and shows it.
            webView.Visibility = Visibility.Hidden;

            webView.NavigationCompleted += this.WebView_NavigationCompleted;
            webView.KeyDown += WebView_KeyDown;
            webView.Focusable = false;

            Common.Log("webView.Languageg=" + webView.Language?.ToString());
        }

        /// <summary>
        /// Every key that reaches the WebView2 control is marked handled, which would swallow
        /// Alt+F4. That combination is therefore detected here and closes the main window directly.
        /// Exceptions are ignored.
        /// </summary>
        private void WebView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (e.Key == Key.F4)
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        MainWindow.main.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private Microsoft.Web.WebView2.Core.CoreWebView2Environment webViewEnv;
        /// <summary>
        /// Async void, so navigateStart does not wait for it. Any failure in creating the
        /// environment, initializing the core or setting the source is shown in a message box
        /// instead of being thrown.
        /// </summary>
        private async void InitializeBrowser(string url)
        {
            try
            {
                // WebView2 user data is kept in a MotoDRPlayer folder under the roaming
                // ApplicationData folder.
                string myWebView2Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MotoDRPlayer";
                // The environment is made once: a later call, as after a map language change, must
                // pass the same one, or EnsureCoreWebView2Async throws.
                webViewEnv ??= await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, myWebView2Folder);
                await webView.EnsureCoreWebView2Async(webViewEnv);
                // Turns off the browser's own shortcut keys, right-click menu and developer tools.
                webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled   = false;
                webView.CoreWebView2.Settings.AreDevToolsEnabled              = false;

                var uriBuilder = new UriBuilder(url);
                webView.Source = uriBuilder.Uri;

            }
            catch (Exception ee)
            {
                System.Windows.Forms.MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Runs after every navigation, including reloads from WebBrowserRefresh, so the host
        /// object is registered and CSFunc runs each time. Page script can then reach CsClass under
        /// the name "class".
        /// </summary>
        private void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                if (webView.CoreWebView2 != null)
                {
                    CsClass.mapviewer = this;
                    webView.CoreWebView2.AddHostObjectToScript("class", CsClass);

                    // Called directly from C#, not from script; it clears the drawn line and sets
                    // javaScriptReady.
                    CsClass.CSFunc();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void Browser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }



        public static void SetSilent(WebBrowser browser, bool silent)   
        {
            
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Clears the coordinate text and hides the browser until the next MapUpdate on an
        /// installed runtime shows it again.
        /// </summary>
        public void Reset()
        {
            longitudeTB.Text = "";
            latitudeTB.Text = "";
            webView.Visibility = Visibility.Hidden;
            NextNonPoly = false;
        }

        string GetMapUrl()
        {
            return "https://www.google.co.jp/maps/";
        }
        /// <summary>
        /// Recorded by navigateStart. MapUpdate shows the browser only when this is true, and CS2JS
        /// sends nothing when it is false.
        /// </summary>
        private bool is_runtime_installed;

        /// <summary>
        /// If the runtime is missing, the installer message is shown and nothing loads.
        /// btnInstaller leads back here after setup exits.
        /// </summary>
        public void navigateStart()
        {
            try
            {
                if (is_webview2_runtime_installed() == false)
                {
                    is_runtime_installed = false;
                    installer_message.Visibility = Visibility.Visible;
                    return;
                }
                

                is_runtime_installed = true;
                installer_message.Visibility = Visibility.Hidden;

                // A saved LANGUAGE setting wins; an empty or blank one falls back to the current
                // culture name.
                string language = Moto_DR_Player.Properties.Settings.Default.LANGUAGE;
                if (language == null || language.Trim().Length == 0)
                {
                    language = CultureInfo.CurrentCulture.Name;
                }
                string url;
                // Only names starting with "ja-JP" load DriveRec.html. For example, "en-US" or
                // plain "ja" load DriveRecEn.html. BaseDirectory is prefixed directly, so the page
                // files are looked for beside the executable.
                if (language.StartsWith("ja-JP"))
                {
                    url = String.Format("file://{0}DriveRec.html", AppDomain.CurrentDomain.BaseDirectory);
                }
                else
                {
                    url = String.Format("file://{0}DriveRecEn.html", AppDomain.CurrentDomain.BaseDirectory);
                }

                InitializeBrowser(url);
            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// GetAvailableBrowserVersionString throws when no runtime is found, so both an empty
        /// version string and any exception count as not installed.
        /// </summary>
        bool is_webview2_runtime_installed()
        {
            try
            {
                string version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignored until the page has reported ready, so resizes during start-up do not touch
            // the browser.
            if (javaScriptReady)
            {
                try
                {
                    update_webview_canvas_size();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The factor is the DPI relative to 96 (for example, 144 DPI gives 1.5), but it is then
        /// forced to 1.0. Width and height are the control's size in device-independent units,
        /// truncated to int.
        /// </summary>
        private void update_webview_canvas_size()
        {
            // get dpi scaling factor

            double factor = EDRscreenDPI / 96.0;
           


            // for now not needed
            factor = 1.0;
            int w = (int)webView.ActualWidth;
            int h = (int)webView.ActualHeight;
     }

        /// <summary>
        /// Reloading raises NavigationCompleted again, which registers the host object again and
        /// runs CSFunc, clearing the line. Errors are swallowed.
        /// </summary>
        public void WebBrowserRefresh()
        {
            try
            {

                webView.Reload();
            }
            catch (Exception ex)
            {
                // For now don't popup error
            }
        }
        /// <summary>
        /// GetInternetConnectionProfile returns null when no profile is connected, which counts as
        /// offline.
        /// </summary>
        private bool CheckInternetConnection()
        {
            ConnectionProfile connections = NetworkInformation.GetInternetConnectionProfile();

            if (connections != null)
            {
                // 0-3  3 is internet access
                return (connections.GetNetworkConnectivityLevel() >= NetworkConnectivityLevel.InternetAccess);
            }
            return false;
        }
        /// <summary>
        /// Any exception from the Windows networking API is treated as no connection.
        /// </summary>
        private bool CheckConnection()
        {

            bool oRet = false;

            try
            {
                oRet = this.CheckInternetConnection();
            }
            catch (Exception ee)
            {
                return false;
            }

            return oRet;
        }
        /// <summary>
        /// Called from MapUpdate on each update. The refresh event is posted to the UI thread only
        /// on a false-to-true change; for example, the states true, false, false, true raise it
        /// once, at the last call.
        /// </summary>
        public void ReconnectCheck()
        {
            bool connection = this.CheckConnection();


            if (connection == true && Connection == false)
            {
                Connection = connection;

                System.Action action = async delegate ()
                {
                    EDR_Map_Refresh.Invoke(null, null);
                };
                Common.runOnUIThread(action);


            }
            Connection = connection;
        }
        /// <summary>
        /// Sends a fixed coordinate through toGpsNonPoly. InvariantCulture keeps '.' as the decimal
        /// separator, so the generated script parses in any locale.
        /// </summary>
        public void MapResetPos()
        {
            NextNonPoly = false;
            CS2JS(string.Format(CultureInfo.InvariantCulture, "toGpsNonPoly({0}, {1})", 33.991073, 143.502417));
        }

        /// <summary>
        /// index selects an entry in the shared GPS_SENSOR_DATA instance. moveCheck turns on noise
        /// correction, which reads the entry before index and may overwrite the entry itself.
        /// </summary>
        public void MapUpdate(int index, bool moveCheck)
        {

            if (is_runtime_installed)
            {
                ReconnectCheck();

                // Like every other change to controls here, showing the browser goes through
                // Common.runOnUIThread.
                if (webView.Visibility == Visibility.Hidden)
                {
                    System.Action show = delegate ()
                    {
                        webView.Visibility = Visibility.Visible;
                    };
                    Common.runOnUIThread(show);
                }
            }

            m_GPS_SENSOR_DATA    = GPS_SENSOR_DATA.GetInstance();
            float _lat             = m_GPS_SENSOR_DATA.GPS[index].Rmc_Data.Latitude;
            float _long            = m_GPS_SENSOR_DATA.GPS[index].Rmc_Data.Longitude;
            
            

            // A zero in either raw value is taken as no fix, and nothing is drawn.
            if (_lat == 0 || _long == 0)      return;

            double latitude  = 0.0;
            double longitude = 0.0;

            // Latitude convert
            convertLatLong(_lat, _long, out latitude, out longitude);

            // Noise check
            if (moveCheck == true)
            {
                // May replace latitude and longitude with a later record's position and write that
                // position back into GPS[index].
                fixGPSNoise(index, moveCheck, ref latitude, ref longitude);
            }

            // web browser not show
            if  (moveCheck == true && ( latitude == 0 && longitude == 0))                return;


           //  JS2CS
            if (javaScriptReady == false)     return;

            try
            {
#pragma warning disable CS4014 // 非同期 メソッドが完了するのを待たずに、現在のメソッドの実行を継続するため、この呼び出しの結果に 'await' 演算子を適用することを検討してください。
                {
                    // The text and the script call run together on the UI thread; values are shown
                    // with five decimals, for example 35.99166.
                    System.Action action = async delegate ()
                    {

                        longitudeTB.Text  = Moto_DR_Player.Properties.Resources.latitude + ":N" + latitude.ToString("F5");
                        latitudeTB.Text   = Moto_DR_Player.Properties.Resources.longitude + ":E" + longitude.ToString("F5");


                        // Map Jump
                        if (NextNonPoly == true)
                        {
                            NextNonPoly = false;
                            // The page's toGpsNonPoly is used for this one update only; later
                            // updates use toGps.
                            CS2JS(string.Format(CultureInfo.InvariantCulture, "toGpsNonPoly({0}, {1})", latitude, longitude));
                        }
                        else
                        {
                            CS2JS(string.Format(CultureInfo.InvariantCulture, "toGps({0}, {1})", latitude, longitude));
                        }

                        Common.Log2("done update " + latitude.ToString() + "|" + longitude.ToString());
                    };
                    Common.runOnUIThread(action);
                }
#pragma warning restore CS4014 // 非同期 メソッドが完了するのを待たずに、現在のメソッドの実行を継続するため、この呼び出しの結果に 'await' 演算子を適用することを検討してください。
            }
            catch (Exception ee) {
        }


        }

        /// <summary>
        /// Handles two cases. If the previous record is 0,0 and this index sits on a
        /// GSENSOR_FIXED_COUNT boundary counted from SensorOffset, the next nine records are
        /// compared with this position. On the sixth of them that lies 10 km or more away, this
        /// record takes that one's position. Otherwise the distance to the previous record is
        /// measured, and 10 km or more hands over to checkNoise. A previous 0,0 off the boundary
        /// converts to 0,0, so that distance is large and checkNoise runs too.
        /// </summary>
        private void fixGPSNoise(int index, bool moveCheck, ref double x, ref double y)
        {
            double  distance;

            float _lat;
            float _long;
            _lat   = m_GPS_SENSOR_DATA.GPS[index - 1].Rmc_Data.Latitude;
            _long  = m_GPS_SENSOR_DATA.GPS[index - 1].Rmc_Data.Longitude;
            //first point
            if (_lat == 0 && _long == 0)
            {
                if ((index - EDR_Const.SensorOffset) % EDR_Const.GSENSOR_FIXED_COUNT == 0)
                {
                    int nNoiseCnt = 0;
                    // i runs from 1 to 9, reading records index+1 through index+9.
                    for (int i = 1; i < 10; i++)
                    {
                        double  _y = 0.0;
                        double  _x = 0.0;

                        var   _g = m_GPS_SENSOR_DATA.GPS[index + i];
                        convertLatLong(_g.Rmc_Data.Latitude, _g.Rmc_Data.Longitude, out _x, out _y);

                        distance = CalculateDistance(x, y, _x, _y);
                        if (distance >= 10)
                        {
                            // 10 km check: CalculateDistance gives km
                            nNoiseCnt++;
                            if (nNoiseCnt >= 6)
                            {
                            
                                m_GPS_SENSOR_DATA.GPS[index].Rmc_Data.Latitude    = _g.Rmc_Data.Latitude;
                                m_GPS_SENSOR_DATA.GPS[index].Rmc_Data.Longitude   = _g.Rmc_Data.Longitude;
                                x = _x;
                                y = _y;
                                break;
                            }
                        }
                    }
                    // Reached whether or not a replacement was made, so the boundary case never
                    // goes on to the previous-record check.
                    return;
                }
            }
            //Latitude convert
            double temp_y = 0.0;
            double temp_x = 0.0;
            convertLatLong(_lat, _long, out temp_y, out temp_x);

            distance        = CalculateDistance(x, y, temp_y, temp_x);
           
            
            
            if (moveCheck == true && distance >= 10)
            {
                checkNoise(45, index, ref x, ref y);
            }
        }


        /// <summary>
        /// Each value packs degrees and minutes as dddmm.mmmm. The integer part of value/100 is the
        /// degrees, and the remainder times 100 is the minutes, which are divided by 60. For
        /// example, 3559.5 gives 35.595, so the result is 35 + 0.595*100/60 = 35.99166 degrees.
        /// Intermediate steps and both results pass through float, so about seven significant
        /// digits survive.
        /// </summary>
        private static void convertLatLong(float  latitude, float longitude, out double x, out double y)
        {
            double temp = latitude / 100.0;
            float  temp2;
            temp2       = (float)Math.Truncate(temp);
            double temp3 = (float)temp % 1f;
            temp3        = temp3 * 100 / 60;
            double temp4 = temp2 + temp3;
            float  latDegrees;
            latDegrees  = (float)temp4;
            // Longitude Convert
            double temp5 = longitude / 100.0;
            temp2       = (float)Math.Truncate(temp5);
            temp3       = (float)temp5 % 1f;
            temp3       = temp3 * 100 / 60;
            double temp6 = temp2 + temp3;
            float  lonDegrees;
            lonDegrees  = (float)temp6;
            
            x      = latDegrees;
            y      = lonDegrees;
        }

        /// <summary>
        /// Scans up to eight records after itemIdx, stopping at the array end, for the first pair
        /// of consecutive records 10 km or more apart. The later record of that pair then supplies
        /// both the returned position and GPS[itemIdx]. If no such pair is found, lat and lon keep
        /// their values.
        /// </summary>
        private void checkNoise(int num, int itemIdx, ref double lat, ref double lon)
        {
            for (int i = itemIdx + 1; i <= itemIdx + 8; i++)
            {
                if (i >= m_GPS_SENSOR_DATA.GPS.Length)
                    break;
                double _lat = 0, _lon = 0;
                double oldLat = 0, oldLon = 0;
                convertLatLong(m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Latitude, m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Longitude, out _lat, out _lon);
                convertLatLong(m_GPS_SENSOR_DATA.GPS[i - 1].Rmc_Data.Latitude, m_GPS_SENSOR_DATA.GPS[i - 1].Rmc_Data.Longitude, out oldLat, out oldLon);
                if (CalculateDistance(_lat, _lon, oldLat, oldLon) >= 10)
                {
                    lat = _lat;
                    lon = _lon;

                    m_GPS_SENSOR_DATA.GPS[itemIdx].Rmc_Data.Latitude = m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Latitude;
                    m_GPS_SENSOR_DATA.GPS[itemIdx].Rmc_Data.Longitude = m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Longitude;
                    
                                     
                    break;
                }
            }
        }

        /// <summary>
        /// A flat-earth approximation in kilometres using the 6378.137 km equatorial radius. The
        /// latitude difference in radians times r gives the north-south distance, the longitude
        /// difference is scaled by the cosine of curLat, and Pythagoras combines the two. For
        /// example, 0.1 degrees of latitude alone gives 0.001745 * 6378.137, about 11.1 km, which
        /// is above the 10 km threshold the noise checks use.
        /// </summary>
        private double CalculateDistance(double curLat, double curLong, double previousLat, double previousLong)
        {
            double _x, _y, d;
            double r = 6378.137; 
            _x    = ((curLat - previousLat) / 180) * Math.PI;
            _y    = ((curLong - previousLong) / 180) * Math.PI;
            double d_x     = r * _x;
            d      = Math.Cos((curLat / 180) * Math.PI) * r * _y;
            double distance = Math.Sqrt(Math.Pow(d_x, 2.0) + Math.Pow(d, 2.0));

            return distance;
        }

        /// <summary>
        /// Fire-and-forget: callers do not wait for the script, its result is discarded and errors
        /// are swallowed.
        /// </summary>
        private async void CS2JS(string jsfunc)
        {
            try
            {
                if (is_runtime_installed == false)
                {
                    return;
                }
                System.Console.WriteLine("js=" + jsfunc);
                await webView.ExecuteScriptAsync(jsfunc);
            }
            catch (Exception)
            {
            }
        }

        public void ClearLine()
        {
            try
            {
                // Dispatcher.Invoke runs both calls synchronously on the control's thread, which
                // WebView2 needs for script execution. The fixed reset position is sent first,
                // then clearLine.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    MapResetPos();
                    CS2JS("clearLine()");
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// COM visibility with an AutoDual class interface lets AddHostObjectToScript expose this
        /// object to page script.
        /// </summary>
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
        [System.Runtime.InteropServices.ComVisible(true)]
        public class JsToCs
        {
            public MapViewerUserControl mapviewer;

            public void CSFunc()
            {
                // Clears the line on the page, then sizes, then sets javaScriptReady; an exception
                // in the first two steps leaves the flag unset.
                try
                {
                    mapviewer.CS2JS("clearLine()");

                    mapviewer.update_webview_canvas_size();

                    MapViewerUserControl.javaScriptReady = true;
                }
                catch (Exception ee){ }
            }

            /// <summary>
            /// Key Input    Event 
            /// </summary>
            /// <param name="key"></param>
            public void KeyDown(int key)
            {
                // Receives a JavaScript key code from the page. The enter flag is cleared on every
                // call and set only for code 13. Space and return only hand focus back to the main
                // window. Every other code, with unknown codes becoming Key.None, is forwarded to
                // MainWindow.PreviewKey as a synthetic KeyEventArgs.
                MainWindow.main._didPressEnter = false;

                System.Console.WriteLine("JS->CS key " + key);

                Key keyNet = Key.None;
                switch (key)
                {
                    case 77:       // 'm' key
                        keyNet = Key.M;
                        break;
                    case 66:       // 'b' key
                        keyNet = Key.B;
                        break;
                    case 78:       // 'n' key
                        keyNet = Key.N;
                        break;
                    case 88:       // 'x' key
                        keyNet = Key.X;
                        break;
                    case 90:       // 'z' key
                        keyNet = Key.Z;
                        break;
                    case 67:       //  'c' key
                        keyNet = Key.C;
                        break;
                    case 32:        // space key
                        keyNet = Key.Space;
                        System.Console.WriteLine("Map KeyDown Space");

                        MainWindow.main.ForceFocusMainApp();    // Keyboard focut
                        return;
                    case 13:        // return key
                        keyNet = Key.Return;
                        MainWindow.main._didPressEnter = true;
                        MainWindow.main.ForceFocusMainApp();    // Keyboard focut
                        return;
                    default:
                        break;                    
                }
                // The synthetic event has no keyboard device and a zero timestamp, and uses the
                // main window's presentation source.
                KeyEventArgs args = new KeyEventArgs(null, PresentationSource.FromVisual(MainWindow.main), 0, keyNet);
                MainWindow.main.PreviewKey(args);
            }
        }

        /// <summary>
        /// Declares a COM interface based on IUnknown, identified by this GUID. PreserveSig makes
        /// QueryService return the HRESULT as an int instead of throwing.
        /// </summary>
        [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [System.Runtime.InteropServices.PreserveSig]
            int QueryService([System.Runtime.InteropServices.In] ref Guid guidService, [System.Runtime.InteropServices.In] ref Guid riid, 
                             [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] out object ppvObject);
        }

        #region

        private void browser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }
        #endregion



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Null-conditional, so a click does nothing when no listener is attached to
            // EDR_Map_Close.
            EDR_Map_Close?.Invoke(sender, System.EventArgs.Empty);
        }

        #region  // Mouse over //
        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Together with UserControl_MouseEnter, this keeps MouseEnterFlg true only while the
            // mouse is over the control.
            MouseEnterFlg = false;
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseEnterFlg = true;
        }
        #endregion

        //  Frame color set
        public void  BorderColor(EDR_BorderColor select)
        {
            // Normal and Source get fixed colours; any other EDR_BorderColor value falls to the
            // default branch. BrushConverter parses the #AARRGGBB strings, all fully opaque here.
            System.Windows.Media.BrushConverter conv = new BrushConverter();
            switch (select)
            {
                case EDR_BorderColor.Normal:
                    MainBorder.BorderBrush = (System.Windows.Media.Brush)conv.ConvertFromString("#FF141414"); // 黒
                    break;

                case EDR_BorderColor.Source:
                    MainBorder.BorderBrush = (System.Windows.Media.Brush)conv.ConvertFromString("#FF00FF33");        // 緑
                    break;

                default:
                    MainBorder.BorderBrush = (System.Windows.Media.Brush)conv.ConvertFromString("#FFFF9900");        // 黄色
                    break;
            }
        }

        #region  //　Browset Keyboard check

        private void browser_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            browser_ShortCutKey(sender, e);
        }

        private void browser_ShortCutKey(object sender, KeyEventArgs e)
        {
            // Only Ctrl combined with the numpad or main-keyboard plus and minus keys is marked
            // handled, so those combinations stop here; all other keys pass through.
            bool  bHandled = false;

            bHandled = ShortCutCtrlAnyOneKey(sender, e);    // Ctrlキー＋
            if (bHandled == true)
            {
                e.Handled = true;      // ｲﾍﾞﾝﾄ・ﾊﾝﾄﾞﾗをｷｬﾝｾﾙする
            }
        }
        #endregion


        private bool ShortCutCtrlAnyOneKey(object sender, KeyEventArgs e)
        {
            bool bHandled = false;
            // Either Ctrl key counts.
            if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down) || ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down))
            {
                // ズーム項目
                if (e.Key == Key.Add || e.Key == Key.OemMinus)
                {
                    bHandled = true;
                }
                else if (e.Key == Key.Subtract || e.Key == Key.OemPlus)
                {
                    bHandled = true;
                }
            }
            return bHandled;
        }


        public void App_Closed()
        {

        }

        private void btnInstaller_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stays disabled while the setup program bundled in the Webview2 folder under the
                // startup path runs. EnableRaisingEvents must be set for Exited to fire.
                btnInstaller.IsEnabled = false;
                Process pro = Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Webview2/MicrosoftEdgeWebview2Setup.exe"));
                pro.EnableRaisingEvents = true;
                pro.Exited += Pro_Exited;
            }
            catch (Exception ee) {
                System.Windows.Forms.MessageBox.Show(ee.Message);
            }
        }

        private void Pro_Exited(object sender, System.EventArgs e)
        {
            try
            {
                // Exited is raised off the UI thread. The button re-enable and navigateStart,
                // which checks for the runtime again and loads the page if it is now present, are
                // therefore posted to the UI thread.
                System.Action action = async delegate ()
                {
                       btnInstaller.IsEnabled = true;

                        navigateStart();
                };
                Common.runOnUIThread(action);
            }
            catch (Exception ee) { }
        }
    }
}
