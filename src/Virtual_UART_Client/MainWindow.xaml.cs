/*
 * Scans for a Bluetooth LE peripheral whose advertised local name contains "Dual-SPP", connects to
 * it, and uses a GATT service with one indication characteristic and one write characteristic as a
 * simple serial link. Pressing Connect starts an active scan with a 5-second one-shot timer. A
 * matching advertisement or the timer, whichever comes first, stops the scan, and only a match
 * goes on to Connect, which works through device, service, characteristics and CCCD and records
 * the outcome as a ConnectionProcessStatus. ReceiveIndication parses incoming values into frames
 * that start with 0xAD and a mode byte, keeping its progress in the static rxbuf, iRcvNum and
 * ucRcvMode across calls. Text lines are shown and appended to a per-device file, and binary CFG
 * frames are unpacked into CFG and written to the same file by OutCfg. The FD query button
 * requests that CFG frame, and Disconnect, reached from the button, a failed connect or a lost
 * link, releases the GATT objects and resets the buttons.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace Virtual_UART_Client
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Frame body store, kept across indications so a frame body may span several of them; 80
        /// bytes is the most a frame can hold before ReceiveIndication drops it.
        /// </summary>
        static byte[] rxbuf = new byte[80];
        /// <summary>
        /// Write index into rxbuf: -1 means no frame is open and bytes are only examined as a
        /// possible header, 0 or more means the next body byte goes to rxbuf[iRcvNum].
        /// </summary>
        static int iRcvNum = -1;

        /// <summary>
        /// RCV mode
        /// </summary>
        static private rcvmod ucRcvMode;
        /// <summary>
        /// Last CFG frame unpacked from rxbuf; its marshalled size also fixes how many body bytes a
        /// CFG frame has.
        /// </summary>
        static private tCFG   CFG;
        /// <summary>
        /// Service and characteristic UUIDs looked up by Connect; the first match of each is used.
        /// </summary>
        static private Guid UUID_VUART_SERVICE = new Guid("49535343-FE7D-4AE5-8FA9-9FAFD205E455");
        static private Guid UUID_VUART_INDICATION = new Guid("49535343-1E4D-4BD9-BA61-23C647249616");
        static private Guid UUID_VUART_WRITE = new Guid("49535343-8841-43F4-A8D4-ECBE34729BB3");

        /// <summary>
        /// Created per scan by AdvertisementWatcher_Start and set to null by
        /// AdvertisementWatcher_Stop, so null also tells AdvertisementWatcher_Received to ignore
        /// advertisements arriving after the scan ended.
        /// </summary>
        private BluetoothLEAdvertisementWatcher advertisementWatcher = null;
        /// <summary>
        /// Holds the matched advertisement's name and address; the ulong address opens the device,
        /// and the hex string names the log file and fills the address box.
        /// </summary>
        private AdvertisementWatcherInformation myDevice;

        // Peripheral Device Name
        private const string DEVNAME_RBLE = "Dual-SPP";

        /// <summary>
        /// Null means not connected: ButtonConnect_Click uses it to choose between scanning and
        /// disconnecting, and ConnectionStatusChanged compares against it to ignore events from
        /// released devices.
        /// </summary>
        private BluetoothLEDevice bluetoothLeConnectedDevice = null;
        private GattDeviceService gattPrimaryService = null;
        private GattCharacteristic characteristicIndicate = null;
        /// <summary>
        /// Target for the control commands; it stays null when Connect cannot find the write
        /// characteristic.
        /// </summary>
        private GattCharacteristic characteristicWrite = null;

        /// <summary>
        /// Set by AdvertisementWatcher_Received before it stops the scan, so
        /// AdvertisementWatcher_Stop can tell a match from a timeout.
        /// </summary>
        private bool isFoundVuartDevice = false;
        private ViewModel viewModel = null;
        /// <summary>
        /// One-shot scan timeout; a match disables it before connecting so the timeout callback
        /// does not also run.
        /// </summary>
        private System.Threading.Timer timer;
        // The write length depends on the MTU size.
        private const int VUART_WRITE_LENGTH = 20;

        /// <summary>
        /// Connection process status
        /// </summary>
        public enum ConnectionProcessStatus
        {
            /// <summary>
            /// Connect releases nothing extra for PreprocessingError and ServiceError, because no
            /// device is held by then, while CharacteristicError and CCCDError go through
            /// Disconnect.
            /// </summary>
            Success = 0,               // Successful connection
            PreprocessingError,        // Error before connection, such as when the service was not found during device scan
            ServiceError,              // Failure to acquire service
            CharacteristicError,       // Failure to acquire characteristic
            CCCDError                  // Failure to write to CCCD
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Initialize ViewModel
            viewModel = new ViewModel();
            // The XAML bindings read button states, status text and received text from this
            // ViewModel; apart from scrolling TextBoxReceive, the code changes the UI only through
            // its properties.
            DataContext = viewModel;

            // Initialize peripheral device information
            myDevice = new AdvertisementWatcherInformation();

            // CFG is static, so each new window starts from an empty struct until a CFG frame
            // arrives.
            CFG = new tCFG();
        }


        #region Common processing
        /// <summary>
        /// Button to search and connect processing of peripheral device
        /// </summary>
        private async void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            // Enable the Connect button again after the process is finished 
            viewModel.button_connect_isenabled = false;

            // A held device means a connection is up, so the same button acts as Disconnect;
            // Connect and Disconnect switch its caption.
            if (bluetoothLeConnectedDevice == null)
            {
                viewModel.textbox_status = "Scanning.";
                // Clearing the flag and the previous device record means a timeout ends the scan
                // without connecting to an earlier match.
                isFoundVuartDevice = false;
                myDevice.Clear();

                // Scans for at most 5000 ms; the button is re-enabled by the timeout callback or
                // by the outcome of Connect.
                AdvertisementWatcher_Start(5000);
            }
            else
            {
                viewModel.textbox_status = "Disconnecting.";
                // The other buttons are disabled first so no other command can be started while
                // the DCO write is awaited.
                viewModel.button_log_isenabled = false;
                viewModel.button_file_isenabled = false;
                viewModel.button_send_isenabled = false;
                // The DCO write is finished before the device is disposed.
                await SendDco();

                // Disconnect releases the GATT objects and re-enables Connect; the status text is
                // set afterwards because Disconnect does not touch it.
                Disconnect();
                viewModel.textbox_status = "Not connected.";
            }
        }

        /// <summary>
        /// Scan start
        /// </summary>
        /// <param name="timeout">Timeout value</param>
        private void AdvertisementWatcher_Start(int timeout)
        {
            // A new watcher per scan; Active mode requests scan responses, which can carry the
            // local name the match relies on.
            advertisementWatcher = new BluetoothLEAdvertisementWatcher();
            advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Active;
            // The handler is attached before Start so no advertisement is missed.
            advertisementWatcher.Received += AdvertisementWatcher_Received;
            advertisementWatcher.Start();

            TimerCallback tcb = AdvertisementWatcherTimer_Callback;
            // Period 0 makes the timer fire once, after timeout milliseconds, on a thread-pool
            // thread.
            timer = new System.Threading.Timer(tcb, null, timeout, 0);
        }

        /// <summary>
        /// Scan stop
        /// </summary>
        private void AdvertisementWatcher_Stop()
        {
            // Detaching before Stop keeps further advertisements from reaching the handler while
            // the watcher stops.
            advertisementWatcher.Received -= AdvertisementWatcher_Received;
            advertisementWatcher.Stop();
            advertisementWatcher = null;

            // A found device is connected, and the timeout no longer fires. From the timeout
            // callback nothing is connected.
            if (isFoundVuartDevice)
            {
                // Change(-1, -1) disables the pending timeout so
                // AdvertisementWatcherTimer_Callback does not report "not found" after a match.
                timer.Change(-1, -1);
                // Connect is async void, so this call returns at its first await and the scan stop
                // finishes without waiting for the connection.
                Connect();
            }
        }

        /// <summary>
        /// Run callback function upon receiving peripheral device advertisement signal
        /// </summary>
        /// <param name="watcher">Advertisement</param>
        /// <param name="eventArgs">Event argument</param>
        public void AdvertisementWatcher_Received(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementReceivedEventArgs eventArgs)
        {
            // Advertisements already queued when the scan stops can still arrive; a null watcher
            // means the scan is over and they are dropped.
            if (advertisementWatcher != null)
            {
                // Matches on a substring, so any local name containing Dual-SPP is accepted.
                if (eventArgs.Advertisement.LocalName.Contains(DEVNAME_RBLE))
                {
                    // Get device name and address
                    myDevice.BluetoothDeviceAddrss_string = string.Format("{0:X}", eventArgs.BluetoothAddress);
                    myDevice.Name = eventArgs.Advertisement.LocalName;
                    // Connect passes this numeric address to FromBluetoothAddressAsync; the string
                    // form above ({0:X}) is uppercase hex with no leading zeros, e.g.
                    // 0x001122AABBCC gives 1122AABBCC, and it names the CFG_ log file.
                    myDevice.BluetoothDeviceAddrss_ulong = eventArgs.BluetoothAddress;
                    isFoundVuartDevice = true;

                    // Stops the scan and, because the flag is now set, goes on to Connect from
                    // this event's thread.
                    AdvertisementWatcher_Stop();
                }
            }
        }

        /// <summary>
        /// Run a callback function upon timeout, while scanning peripheral device
        /// </summary>
        /// <param name="state"></param>
        private void AdvertisementWatcherTimer_Callback(object state)
        {
            // The timer is disabled first so it cannot fire again.
            timer.Change(-1, -1);

            // isFoundVuartDevice is still false here, so AdvertisementWatcher_Stop only stops the
            // scan and does not connect.
            AdvertisementWatcher_Stop();
            viewModel.textbox_status = "Peripheral device was not found.";
            // Re-enables Connect so the user can scan again.
            viewModel.button_connect_isenabled = true;
        }

        /// <summary>
        /// Process of connecting to peripheral device (if successful)
        /// </summary>
        private async void Connect()
        {
            // Starts as Success and is overwritten by the failing step; the checks at the end
            // decide what to release and what to show.
            ConnectionProcessStatus connectionProcessStatus = ConnectionProcessStatus.Success;
            viewModel.textbox_status = "Connecting.";

            // Configuring Bluetooth connection        
            bluetoothLeConnectedDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(myDevice.BluetoothDeviceAddrss_ulong);
            // A null device means the address could not be opened; nothing is held, so this ends
            // as PreprocessingError.
            if (bluetoothLeConnectedDevice != null)
            {
                // Get Service
                GattDeviceServicesResult result = await bluetoothLeConnectedDevice.GetGattServicesForUuidAsync(UUID_VUART_SERVICE);
                // Needs both a successful status and at least one service; an empty result also
                // counts as ServiceError.
                if ((result.Status == GattCommunicationStatus.Success) && (result.Services.Count > 0))
                {
                    // The first service found is used.
                    gattPrimaryService = result.Services[0];

                    // Get Indication Characteristic
                    GattCharacteristicsResult characteristicsResult = await result.Services[0].GetCharacteristicsForUuidAsync(UUID_VUART_INDICATION);
                    // Without the indication characteristic there is nothing to receive on, so the
                    // write characteristic is not looked up and the result is CharacteristicError.
                    if ((characteristicsResult.Status == GattCommunicationStatus.Success) && (characteristicsResult.Characteristics.Count > 0))
                    {                        
                        // The first matching characteristic is kept, and ReceiveIndication is
                        // attached to its ValueChanged before notifications are enabled, so values
                        // sent right after subscribing are not lost.
                        characteristicIndicate = characteristicsResult.Characteristics[0];

                        // Register Indication Event
                        characteristicIndicate.ValueChanged += ReceiveIndication;

                        // Get Write Characteristic
                        characteristicsResult = await result.Services[0].GetCharacteristicsForUuidAsync(UUID_VUART_WRITE);
                        // If the write characteristic is missing, the CCCD write below still runs;
                        // the status stays CharacteristicError, so the final checks disconnect
                        // even when the CCCD write succeeds.
                        if ((characteristicsResult.Status == GattCommunicationStatus.Success) && (characteristicsResult.Characteristics.Count > 0))
                        {
                            // Store characteristics for use every time you send them
                            characteristicWrite = characteristicsResult.Characteristics[0];
                        }
                        else
                        {
                            connectionProcessStatus = ConnectionProcessStatus.CharacteristicError;
                        }

                        // CCCD Write
                        try
                        {
                            // Writing Notify to the CCCD makes the peripheral send values and
                            // ValueChanged fire; a failed status and an exception both end as
                            // CCCDError.
                            if (await characteristicIndicate.WriteClientCharacteristicConfigurationDescriptorAsync(
                                GattClientCharacteristicConfigurationDescriptorValue.Notify) == GattCommunicationStatus.Success)
                            {
                                viewModel.textbox_status = "Connected.";
                                viewModel.button_connect_content = "Disconnect";
                                // The link-loss handler below is subscribed only after a full
                                // connection, so a failed connect never triggers it.
                                viewModel.textbox_bdaddress = myDevice.BluetoothDeviceAddrss_string;
                                // Additional processing for forced disconnection
                                bluetoothLeConnectedDevice.ConnectionStatusChanged += ConnectionStatusChanged;
                                // The connect button, disabled since the click, is re-enabled here
                                // to act as Disconnect.
                                viewModel.button_connect_isenabled = true;
                                viewModel.button_send_isenabled = true;
                            }
                            else
                            {
                                // The final checks keep this text, since they overwrite the status
                                // only for PreprocessingError, ServiceError and
                                // CharacteristicError.
                                viewModel.textbox_status = "Failed to write to CCCD. Please disconnect.";
                                connectionProcessStatus = ConnectionProcessStatus.CCCDError;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is shown in a dialog; the status text is not
                            // changed, so after cleanup it still reads "Connecting.".
                            MessageBox.Show(ex.ToString(), "CCCD Write Error.");
                            connectionProcessStatus = ConnectionProcessStatus.CCCDError;
                        }
                    }
                    else
                    {
                        connectionProcessStatus = ConnectionProcessStatus.CharacteristicError;
                    }
                }
                else
                {
                    // The device is released right here, because ServiceError skips Disconnect in
                    // the final checks.
                    bluetoothLeConnectedDevice.Dispose();
                    bluetoothLeConnectedDevice = null;
                    connectionProcessStatus = ConnectionProcessStatus.ServiceError;
                }
            }
            else
            {
                connectionProcessStatus = ConnectionProcessStatus.PreprocessingError;
            }

            // These two failures hold no GATT objects, so the button is simply re-enabled.
            if (connectionProcessStatus == ConnectionProcessStatus.PreprocessingError
             || connectionProcessStatus == ConnectionProcessStatus.ServiceError)
            {
                viewModel.textbox_status = "Connection failed.";
                viewModel.button_connect_isenabled = true;
            }
            else if (connectionProcessStatus != ConnectionProcessStatus.Success)
            {
                // Characteristic and CCCD failures can hold a device, a service and a subscribed
                // characteristic; Disconnect releases them and re-enables Connect.
                Disconnect();
                if (connectionProcessStatus == ConnectionProcessStatus.CharacteristicError)
                {
                    viewModel.textbox_status = "Connection failed.";
                }
            }
        }

        /// <summary>
        /// Processing of forced disconnection
        /// </summary>
        private void Disconnect()
        {
            // Each handle is checked for null because Disconnect also runs after a partial
            // connect, when some were never set.
            if (characteristicIndicate != null)
            {
                characteristicIndicate.Service.Dispose();
            }

            if (gattPrimaryService != null)
            {
                gattPrimaryService.Dispose();
            }

            if (bluetoothLeConnectedDevice != null)
            {
                bluetoothLeConnectedDevice.Dispose();
            }

            // Every way out of a connection forgets it and makes Connect usable again.
            bluetoothLeConnectedDevice = null;
            gattPrimaryService = null;
            characteristicIndicate = null;
            characteristicWrite = null;
            viewModel.textbox_bdaddress = "";
            viewModel.button_connect_content = "Connect";
            viewModel.button_connect_isenabled = true;
            // Sending is disabled because characteristicWrite is now null; the status text is left
            // to the caller.
            viewModel.button_send_isenabled = false;
        }

        /// <summary>
        /// Connection lost, for example when the peripheral is switched off
        /// </summary>
        /// <param name="sender">Device</param>
        /// <param name="args">Event argument</param>
        private void ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Handled on the UI thread like the Disconnect button. A device that was already
            // released is no longer bluetoothLeConnectedDevice, so its late event does nothing.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // ConnectionStatus is read again when this runs on the UI thread, so a link that
                // is connected again by then is left alone.
                if ((sender == bluetoothLeConnectedDevice)
                 && (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected))
                {
                    Disconnect();
                    viewModel.textbox_status = "Not connected.";
                }
            }));
        }

        /// <summary>
        /// Reception of indication processing
        /// </summary>
        /// <param name="sender">Indication</param>
        /// <param name="eventArgs">Event argument</param>
        private void ReceiveIndication(GattCharacteristic sender, GattValueChangedEventArgs eventArgs)
        {
            // Collects every text line completed in this indication, each with \x0D\x0A appended,
            // so the UI is updated once per call.
            string str_rts = "";
            int i;
            byte[] receiveBuf = new byte[eventArgs.CharacteristicValue.Length];
            // The whole value is copied first, because header detection looks back at the previous
            // byte.
            DataReader.FromBuffer(eventArgs.CharacteristicValue).ReadBytes(receiveBuf);
            for (i = 0; i < eventArgs.CharacteristicValue.Length; i++)
            {
                // Checked before storing: once 80 bytes are held without a frame end, this byte
                // falls through to the header check instead of being stored.
                if (iRcvNum >= rxbuf.Length)
                {
                    // Frame does not fit in the receive buffer: drop it and wait for the next header
                    iRcvNum = -1;
                }

                // Inside a frame every byte is stored, 0xAD included; headers are only recognised
                // while no frame is open.
                if (iRcvNum >= 0)
                {
                    // normal scence
                    rxbuf[iRcvNum] = receiveBuf[i];
                    iRcvNum++;

                    // Example: an indication 0xAD, 0x03, 'O', 'K', chCR, chLF opens a text frame
                    // at the second byte and stores four bytes, ending with iRcvNum at 4. It then
                    // finds chCR at rxbuf[2] and chLF at rxbuf[3] and emits the line "OK".
                    if (ucRcvMode == rcvmod.RCVMOD_DATA)
                    {
                        // not special scence
                        if ((iRcvNum > 1)
                         && (rxbuf[iRcvNum - 2] == Constants.chCR) 
                         && (rxbuf[iRcvNum - 1] == Constants.chLF))
                        {
                            // The two terminator bytes are left out of the line, and the bytes are
                            // decoded as ASCII.
                            string str_line = Encoding.ASCII.GetString(rxbuf, 0, iRcvNum-2);            /*受信データ*/

                            // Each line is appended to CFG_<hex address>.TXT in the current
                            // working directory, opening and closing the file for every line.
                            string txtFileName = $"CFG_{myDevice.BluetoothDeviceAddrss_string}.TXT";
                            // StreamWriterのインスタンス化情にパスを指定
                            using (StreamWriter writer = new StreamWriter(Path.Combine(Directory.GetCurrentDirectory(), txtFileName), true))
                            {
                                // テキストを書き込み
                                writer.WriteLine(str_line);
                            }
                            str_rts += str_line + "\x0D\x0A";
                            // Back to -1, so the next line needs its own 0xAD 0x03 header.
                            iRcvNum = -1;
                        }
                    }
                    // special scence
                    else if ((ucRcvMode == rcvmod.RCVMOD_CFG) 
                          && (iRcvNum >= Marshal.SizeOf(CFG)))
                    {
                        // A CFG frame has no terminator and ends purely by length. Once
                        // Marshal.SizeOf(CFG) bytes are held, rxbuf is pinned so the garbage
                        // collector cannot move it while PtrToStructure copies its start into a
                        // tCFG.
                        GCHandle pinnedPacket = GCHandle.Alloc(rxbuf, GCHandleType.Pinned);
                        CFG = (tCFG)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(tCFG));
                        pinnedPacket.Free();         // don't forget to release.

                        // Reset before logging, so the next byte is examined as a header.
                        iRcvNum = -1;

                        // The dump goes to the same file as the text lines; the dialog then blocks
                        // this handler until it is closed.
                        OutCfg();
                        MessageBox.Show("Recv [FD]", "");
                    }
                }
                else if ((i > 0) 
                      && (receiveBuf[i-1] == 0xAD))
                {
                    // 0x03 opens a text frame ended by chCR chLF, and chDEL opens a fixed-size CFG
                    // frame. 0x02 and any other byte after 0xAD leave iRcvNum at -1.
                    if (receiveBuf[i] == 0x03)
                    {
                        ucRcvMode = rcvmod.RCVMOD_DATA;
                        iRcvNum = 0;
                    }
                    else if (receiveBuf[i] == 0x02)
                    {
                        // nothing
                    }
                    else if (receiveBuf[i] == Constants.chDEL)
                    {
                        ucRcvMode = rcvmod.RCVMOD_CFG;
                        iRcvNum = 0;
                    }
                }
            }

            // Every line that ended in this indication is shown.
            if (str_rts.Equals("") == false)
            {
                // ValueChanged is raised off the UI thread, so the text box is updated through the
                // Dispatcher; Invoke waits for the update before the handler returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Display the received character string in the Text area.
                    viewModel.textbox_receive_text += str_rts;
                    TextBoxReceive.ScrollToEnd();
                }));
            }
        }
        /// <summary>
        /// Send the Control command
        /// </summary>
        private async Task SendDco()
        {
            // The DCO command is only the two-byte header 0xAD 0x02, a pair ReceiveIndication does
            // not act on.
            IBuffer writeBuf = CryptographicBuffer.CreateFromByteArray(new byte[] { 0xAD, 0x02 });

            // WriteWithoutResponse completes without an acknowledgement from the peripheral.
            await characteristicWrite.WriteValueAsync(writeBuf, GattWriteOption.WriteWithoutResponse);
        }
        /// <summary>
        /// Send the CFG command
        /// </summary>
        private async void SendCfg()
        {
            // Requests a CFG frame with the header 0xAD chDEL; ReceiveIndication enters CFG mode
            // when a frame with that same header comes back.
            IBuffer writeBuf = CryptographicBuffer.CreateFromByteArray(new byte[] { 0xAD, Constants.chDEL });

            await characteristicWrite.WriteValueAsync(writeBuf, GattWriteOption.WriteWithoutResponse);
        }
        /// <summary>
        /// Write the received CFG to the text file
        /// </summary>
        private void OutCfg()
        {
            // Appends one labelled line per field, starting with the device address, so each query
            // adds another block to the same file.
            string str = "";
            string txtFileName = $"CFG_{myDevice.BluetoothDeviceAddrss_string}.TXT";
            using (StreamWriter writer = new StreamWriter(Path.Combine(Directory.GetCurrentDirectory(), txtFileName), true))
            {
                str = $"DEVICE,[{myDevice.BluetoothDeviceAddrss_string}]";
                writer.WriteLine(str);
                str = $"CFG.tadj_done = {CFG.tadj_done}";
                writer.WriteLine(str);
                str = $"CFG.tadj = {CFG.tadj}";
                writer.WriteLine(str);
                str = $"CFG.hi.jig = {CFG.hi.jig}";
                writer.WriteLine(str);
                str = $"CFG.hi.thout = {CFG.hi.thout}";
                writer.WriteLine(str);
                str = $"CFG.hi.th = {CFG.hi.th}";
                writer.WriteLine(str);
                str = $"CFG.hi.tp = {CFG.hi.tp}";
                writer.WriteLine(str);
                str = $"CFG.hi.done = {CFG.hi.done}";
                writer.WriteLine(str);
                str = $"CFG.lo.jig = {CFG.lo.jig}";
                writer.WriteLine(str);
                str = $"CFG.lo.thout = {CFG.lo.thout}";
                writer.WriteLine(str);
                str = $"CFG.lo.th = {CFG.lo.th}";
                writer.WriteLine(str);
                str = $"CFG.lo.tp = {CFG.lo.tp}";
                writer.WriteLine(str);
                str = $"CFG.lo.done = {CFG.lo.done}";
                writer.WriteLine(str);
                str = $"CFG.ofst.tp = {CFG.ofst.tp}";
                writer.WriteLine(str);
                str = $"CFG.ofst.th = {CFG.ofst.th}";
                writer.WriteLine(str);
                str = $"CFG.ofst.done = {CFG.ofst.done}";
                writer.WriteLine(str);
                // The labels use bb[0] to bb[4] while the fields are bb35 to bb55, so the file
                // keeps array-style names in that order.
                str = $"CFG.bb[0].slp = {CFG.bb35.slp}";        // 35℃ 0度
                writer.WriteLine(str);
                str = $"CFG.bb[0].tp = {CFG.bb35.tp}";
                writer.WriteLine(str);
                str = $"CFG.bb[0].th = {CFG.bb35.th}";
                writer.WriteLine(str);
                str = $"CFG.bb[0].done = {CFG.bb35.done}";
                writer.WriteLine(str);
                str = $"CFG.bb[1].slp = {CFG.bb40.slp}";        // 40℃ 0度
                writer.WriteLine(str);
                str = $"CFG.bb[1].tp = {CFG.bb40.tp}";
                writer.WriteLine(str);
                str = $"CFG.bb[1].th = {CFG.bb40.th}";
                writer.WriteLine(str);
                str = $"CFG.bb[1].done = {CFG.bb40.done}";
                writer.WriteLine(str);
                str = $"CFG.bb[2].slp = {CFG.bb45.slp}";        // 45℃ 0度
                writer.WriteLine(str);
                str = $"CFG.bb[2].tp = {CFG.bb45.tp}";
                writer.WriteLine(str);
                str = $"CFG.bb[2].th = {CFG.bb45.th}";
                writer.WriteLine(str);
                str = $"CFG.bb[2].done = {CFG.bb45.done}";
                writer.WriteLine(str);
                str = $"CFG.bb[3].slp = {CFG.bb50.slp}";        // 50℃ -20度
                writer.WriteLine(str);
                str = $"CFG.bb[3].tp = {CFG.bb50.tp}";
                writer.WriteLine(str);
                str = $"CFG.bb[3].th = {CFG.bb50.th}";
                writer.WriteLine(str);
                str = $"CFG.bb[3].done = {CFG.bb50.done}";
                writer.WriteLine(str);
                str = $"CFG.bb[4].slp = {CFG.bb55.slp}";            // 55℃ -20
                writer.WriteLine(str);
                str = $"CFG.bb[4].tp = {CFG.bb55.tp}";
                writer.WriteLine(str);
                str = $"CFG.bb[4].th = {CFG.bb55.th}";
                writer.WriteLine(str);
                str = $"CFG.bb[4].done = {CFG.bb55.done}";
                writer.WriteLine(str);
                // sno is padded to at least four hex digits; lot and flag are padded to two.
                str = $"CFG.sn.sno = 0x{CFG.sn.sno:X4}";
                writer.WriteLine(str);
                str = $"CFG.sn.lot = 0x{CFG.sn.lot:X2}";
                writer.WriteLine(str);
                str = $"CFG.flag = 0x{CFG.flag:X2}";
                writer.WriteLine(str);

            }
        }
        #endregion

        /// <summary>
        /// FD queryボタンが押されたら実行する
        /// </summary>
        private void Button_ReadFD_Click(object sender, RoutedEventArgs e)
        {
            // Only sends the request; the reply is handled by ReceiveIndication in CFG mode, which
            // calls OutCfg.
            SendCfg();
        }
    }
}
