/*
 * Talks to a device over a serial port. It sends command frames built by Proto and parses the
 * replies into a 16-bit status word and a version string. Each command method builds a frame,
 * opens the port if needed and writes it. Replies arrive asynchronously in DataReceivedHandler,
 * which appends the bytes to a shared buffer and removes complete frames from its front. A 200 ms
 * timer armed after each receive marks the buffer as stale, so the next receive throws away any
 * leftover partial frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Timers;

namespace Renlarex.ML.Products.DWA {
    public class DWA100 {
        [Flags]
        public enum SystemStatus : ushort {
            C01 = 0x0001,
            C02 = 0x0002,
            C03 = 0x0004,
            C04 = 0x0008,
            C05 = 0x0010,
            C06 = 0x0020,
            C07 = 0x0040,
            C08 = 0x0080,
            C09 = 0x0100,
            C10 = 0x0200,
            C11 = 0x0400,
            C12 = 0x0800,
            C13 = 0x1000,
            C14 = 0x2000,
            C15 = 0x4000,
            BUZ = 0x8000,
        }
        /// <summary>
        /// Starts as COM1 at 1200 baud with 8 data bits, no parity and two stop bits. Only the port
        /// name can be changed, through PortNumber.
        /// </summary>
        private SerialPort sport = new SerialPort("COM1", 1200, Parity.None, 8, StopBits.Two);
        private System.Timers.Timer timer = new System.Timers.Timer(200);
        /// <summary>
        /// Bytes not yet parsed. They persist across receive events until a frame consumes them or
        /// a timeout discards them.
        /// </summary>
        private StringBuilder strRx = new StringBuilder();
        private SystemStatus status = 0;
        /// <summary>
        /// Set by the timer handler and read and cleared by the receive handler.
        /// </summary>
        private Boolean fTimeout = false;
        private String version = null;
        /// <summary>
        /// The port stays closed here until Open or the first command. DiscardNull is false so zero
        /// bytes, which the status bytes may contain, are kept.
        /// </summary>
        public DWA100() {
            sport.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            sport.DiscardNull = false;
            sport.RtsEnable = true;
            sport.DtrEnable = true;
            timer.Elapsed += new ElapsedEventHandler(TimerElapsedHandler);
        }

        public SystemStatus Status { get { return status; } }
        
        public String Version {
            get { return version; }
            set { 
                version = value;
            }
        }

        /// <summary>
        /// Returns true if any bit of Key is set, so a combined key such as C01|C02 matches when
        /// either bit is set.
        /// </summary>
        public Boolean GetStatus(SystemStatus Key) {
            return ((ushort)status & (ushort)Key) > 0;
        }

        /// <summary>
        /// Prints 16 characters, one per bit from C01 up to BUZ, with '-' for each clear bit. For
        /// example, status 0x8003 prints "12-------------B".
        /// </summary>
        public void PrintStatus() {
            StringBuilder sb = new StringBuilder("----------------");

            if(GetStatus(SystemStatus.C01)) sb[0] = '1';
            if(GetStatus(SystemStatus.C02)) sb[1] = '2';
            if(GetStatus(SystemStatus.C03)) sb[2] = '3';
            if(GetStatus(SystemStatus.C04)) sb[3] = '4';
            if(GetStatus(SystemStatus.C05)) sb[4] = '5';
            if(GetStatus(SystemStatus.C06)) sb[5] = '6';
            if(GetStatus(SystemStatus.C07)) sb[6] = '7';
            if(GetStatus(SystemStatus.C08)) sb[7] = '8';
            if(GetStatus(SystemStatus.C09)) sb[8] = '9';
            if(GetStatus(SystemStatus.C10)) sb[9] = 'A';
            if(GetStatus(SystemStatus.C11)) sb[10] = 'B';
            if(GetStatus(SystemStatus.C12)) sb[11] = 'C';
            if(GetStatus(SystemStatus.C13)) sb[12] = 'D';
            if(GetStatus(SystemStatus.C14)) sb[13] = 'E';
            if(GetStatus(SystemStatus.C15)) sb[14] = 'F';
            if(GetStatus(SystemStatus.BUZ)) sb[15] = 'B';
            Console.Clear();
            Console.WriteLine(sb.ToString());
            sb = null;
        }

        private void DataReceivedHandler(Object sender, SerialDataReceivedEventArgs e) {
            byte[] buff;
            char[] charBuff;
            // The timer fired since the last receive, so whatever is left in the buffer is an
            // incomplete stale frame.
            if(fTimeout) {
                fTimeout = false;
                strRx.Length = 0;
            }
            
            buff = new byte[sport.BytesToRead];
            charBuff = new char[buff.Length];
            sport.Read(buff, 0, buff.Length);
            // Copies each byte to the char with the same code, with no text decoding. This is why
            // the status bytes can be read back later with plain (byte) casts.
            Array.Copy(buff, charBuff, buff.Length);
            strRx.Append(charBuff);
            buff = null;
            charBuff = null;
            // Consumes frames from the front of the buffer until too few bytes remain. An "OK"
            // frame needs 3 bytes and any other frame needs 5.
            while(true) {
                if(strRx.Length == 0) return;
                if(strRx.Length >= 3) {
                    // Proceed OK
                    if(strRx.ToString(0, 2) == "OK") {
                        // An OK reply is the two letters plus one more byte, and all three are
                        // removed.
                        strRx.Remove(0,3);
                    }
                    else if(strRx.Length >= 5) {
                        // Proceed status
                        if(strRx.ToString(0,2) == "MY" || strRx.ToString(0,2) == "ST") {
                            // Accepted only when Proto.CRC over all five chars returns 0. The
                            // frame is removed either way. For example, 'S','T',0x80,0x03 followed
                            // by a valid check byte sets status to 0x8003, which is BUZ, C02 and
                            // C01.
                            if(Proto.CRC(strRx.ToString().ToCharArray(0, 5), 0, 5) == 0) {
                                byte hb, lb;
                                hb = (byte)strRx[2];
                                lb = (byte)strRx[3];
                                status = (SystemStatus)((hb << 8) | lb);

                            }
                            strRx.Remove(0, 5);
                        }
                        else if (strRx.ToString(0,1) == "V") {
                            // The version is the four chars starting with 'V', and the fifth char
                            // is covered only by the check.
                            if(Proto.CRC(strRx.ToString().ToCharArray(0, 5), 0, 5) == 0) {
                                version = strRx.ToString(0, 4);
                            }
                            strRx.Remove(0, 5);
                        }
                        else
                            strRx.Remove(0, 1);
                    }
                    else
                        break;
                }
                else
                    break;
            }
            // Arms the timeout. If no further data arrives within the interval, the buffer is
            // treated as stale.
            timer.Enabled = true;
  
        }

        /// <summary>
        /// Disables itself, so the timer fires once per arming.
        /// </summary>
        private void TimerElapsedHandler(Object sender, ElapsedEventArgs e) {
            timer.Enabled = false;
            fTimeout = true;
        }

        public String PortNumber {
            get {
                return sport.PortName;
            }
            set {
                // Renaming is silently ignored while the port is open.
                if(sport.IsOpen) return;
                sport.PortName = value;
            }
        }

        public void Open() {
            sport.Open();
        }

        public void Close() {
            sport.Close();
        }

        public void On(Byte Nr) {
            byte[] cmd = Proto.GetBytes(Proto.Function.OneOn, Nr);
            // If Proto yields no frame, nothing is sent and the port is not opened.
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        public void Off(Byte Nr) {
            byte[] cmd = Proto.GetBytes(Proto.Function.OneOff, Nr);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        public void AllOn() {
            byte[] cmd = Proto.GetBytes(Proto.Function.AllOn, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        public void AllOff() {
            byte[] cmd = Proto.GetBytes(Proto.Function.AllOff, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        public void BuzzOn() {
            byte[] cmd = Proto.GetBytes(Proto.Function.BuzzOn, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        public void BuzzOff() {
            byte[] cmd = Proto.GetBytes(Proto.Function.BuzzOff, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        /// <summary>
        /// Only sends the request. Status changes later, when the reply is parsed on the receive
        /// event.
        /// </summary>
        public void GetStatus() {
            byte[] cmd = Proto.GetBytes(Proto.Function.Status, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }

        /// <summary>
        /// Version is set asynchronously, once a reply passes the check.
        /// </summary>
        public void GetVersion() {
            byte[] cmd = Proto.GetBytes(Proto.Function.Version, 0);
            if(cmd == null) return;
            if(!sport.IsOpen) Open();
            sport.Write(cmd, 0, cmd.Length);
        }
    }
}
