/*
 * Finds serial ports by matching a keyword against the caption of each WMI Win32_SerialPort
 * instance, and drives an external flashing program through a command file. GetLPCSerialPortName
 * returns the first matching DeviceID, GetLPCSerialPortNames collects all matching ones, and
 * GetPortName prints the names SerialPort reports. Update turns a port name such as COM3 into its
 * number and fills a template into a temporary command file beside the template. It then runs the
 * given executable on that file and checks the output for a success marker. The methods share no
 * state, and a DeviceID from the lookups can be passed to Update as its port.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO.Ports;
using System.Diagnostics;

namespace Lanvalor.LPCSerial
{

    public class LPCSerial
    {
        /// <summary>
        /// Returns the DeviceID of the first port whose caption contains keyword, and passes that
        /// caption out through name; an empty keyword matches the first port listed, because
        /// IndexOf of an empty string is 0.
        /// </summary>
        public static string GetLPCSerialPortName(string keyword, out string name)
        {
            using (ManagementClass mc = new ManagementClass("Win32_SerialPort"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
            {
                string caption;
                string deviceId;
                while (enumerator.MoveNext())
                {
                    ManagementObject o = (ManagementObject)enumerator.Current;
                    // Each port's caption and device ID are echoed to the console as it is
                    // scanned, matched or not.
                    Console.WriteLine(o.GetPropertyValue("Caption"));
                    Console.WriteLine(o.GetPropertyValue("DeviceID"));
                    caption = o.GetPropertyValue("Caption").ToString();
                    deviceId = o.GetPropertyValue("DeviceID").ToString();
                    if (caption.IndexOf(keyword) >= 0)
                    {
                        name = caption;
                        return deviceId;
                    }
                }
            }
            // With no match, both the returned ID and name are empty strings, so callers test for
            // "" rather than null.
            name = "";
            return "";
        }

        /// <summary>
        /// Here an empty keyword is checked explicitly and accepts every port; the list holds
        /// DeviceIDs in enumeration order and is empty when nothing matches.
        /// </summary>
        public static List<string> GetLPCSerialPortNames(string keyword, string ignoreKeyword = "")
        {
            // リストを作成
            List<string> portName = new List<string>();

            using (ManagementClass mc = new ManagementClass("Win32_SerialPort"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ManagementObject o = (ManagementObject)enumerator.Current;

                    Console.WriteLine(o.GetPropertyValue("Caption"));
                    Console.WriteLine(o.GetPropertyValue("DeviceID"));

                    string caption = o.GetPropertyValue("Caption").ToString();
                    string deviceId = o.GetPropertyValue("DeviceID").ToString();
                    if (keyword == string.Empty || caption.IndexOf(keyword) >= 0)
                    {
                        if (ignoreKeyword == string.Empty || caption.IndexOf(ignoreKeyword) != 0)
                        {
                            portName.Add(deviceId);
                        }
                    }
                }
            }

            return portName;
        }

        // 利用可能なポート名の取得
        public static void GetPortName()
        {
            foreach (string port in SerialPort.GetPortNames())
            {
                Console.WriteLine(port);
            }
        }

        // 書込処理
        public static bool Update(string fmexe, string port, string hexfile, string template, out string emsg)
        {

            try
            {
                //エラーメッセージ
                emsg = String.Empty;

                // COM + ポート番号のフォーマットがあっているかどうか
                if (port.Substring(0, 3) != "COM")
                {
                    emsg = "Invalidate Port Number: " + port;
                    return false;
                }
                // ポート番号
                string portnumStr = port.Remove(0, "COM".Length);

                // テンプレートファイルを開く
                // テンプレートファイルと同じフォルダに読み込んだファイル名にパラメータを書き換えた一時ファイルを作成する
                string commandFile = System.IO.Path.GetDirectoryName(template) + "\\_temp.txt";

                // テンプレートファイルからパラメータを出力し書込コマンドを作成
                using (System.IO.StreamReader sr_template = new System.IO.StreamReader(template))
                {

                    // 書き込みのファイルを開く(テンプレートファイルと同じフォルダに作成される)
                    using (System.IO.StreamWriter sw_temp = new System.IO.StreamWriter(commandFile))
                    {
                        // Peek returns -1 at end of file, so every template line is copied, with
                        // both placeholders replaced on each line.
                        while (sr_template.Peek() >= 0)
                        {
                            //行に格納し書き込み処理を行う
                            string line = sr_template.ReadLine();

                            // $D$ -> ポート番を挿入
                            line = line.Replace("$D$", portnumStr);

                            // $F$ -> ファームウエアを挿入
                            line = line.Replace("$F$", hexfile);


                            //テキストファイル書込
                            sw_temp.WriteLine(line);
                        }
                    }
                }

                // 引数を作る ( プロセスを起動するではスペースを含んだままのファイル名を渡せないぽ)
                // @"xxx\_temp.txt"  ( エスケープ形式ではなく、@をつけて最後に”)
                string commandFileArgument = "@\"" + commandFile + "\"";

                // プロセスを生成しコマンドラインを実行(同期的)
                System.Diagnostics.ProcessStartInfo psInfo
                    = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = fmexe,
                        Arguments = commandFileArgument,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    };


                // プロセスを実行し　出力を取得する
                string results;
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psInfo))
                {
                    // Reading standard output needs RedirectStandardOutput with UseShellExecute
                    // false; ReadToEnd returns the tool's whole output once the stream closes.
                    results = process.StandardOutput.ReadToEnd();
                }

                // 改行文字を \n に統一したい
                results = results.Replace("\r\r\n", "\n");

                // Verify passed の文字を検索して結果を返す
                if (results.IndexOf("Verify passed") >= 0)
                {
                    // Success rests only on the text "Verify passed" in the output, not on the
                    // exit code; otherwise the whole output becomes emsg.
                    return true;
                }
                else
                {
                    //エラーメッセージセット
                    emsg = results;
                    return false;
                }

            }
            catch (Exception ex)
            {

                // Any exception, such as a missing template or executable, ends as false with its
                // message in emsg.
                emsg = ex.Message;
                return false;
            }
        }
    }
}
