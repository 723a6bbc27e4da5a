namespace TalvaNia
{
    using BelvaTo;
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;    
    using System.Xml;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // 145561212 --> Mail mit Standardempfänger versenden, ohne Email-Programm anzuzeigen (wird von Quataza nach Klick auf Button in Quataza-Mail-Fenster gesetzt für 2.Aufruf des Mailprogrammes)
        public const string WindowMessageName = "QuatazaMailNachricht";
        /// <summary>
        /// When the first argument parses to this value, the Thunderbird branch is skipped and
        /// Outlook sends without showing the item.
        /// </summary>
        public const int GarreTraAutoSend      = 145561212;
        
        static int GarreTraId;
        static int ThisWinId;
        static int MsgId;

        static int MappedMemSize;
        static MapMem MappedMem;

        [DllImport("User32.dll")]
        static extern int RegisterWindowMessage(string lpString);

        [DllImport("User32.dll")]
        public static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();


        public MainWindow(string[] args)
        {
            try
            {
                InitializeComponent();
                MappedMem = new MapMem();

                if (args != null && args.Length > 0)
                {
                    // The first argument both names the shared memory and sets GarreTraId. A
                    // non-numeric value throws at int.Parse and ends in the message box.
                    MappedMem.MappedMemName = "Mem" + args[0];
                    GarreTraId = int.Parse(args[0]);
                }

                SendMail();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                this.Close();
            }
        }



        // not used
        private void InitializeWindowMessage()
        {
            MsgId = RegisterWindowMessage(WindowMessageName);

            System.Windows.Window thisWin;
            thisWin = System.Windows.Window.GetWindow(this);
            WindowInteropHelper InteropThis = new WindowInteropHelper(thisWin);
            ThisWinId = InteropThis.Handle.ToInt32();

            PostMessage(GarreTraId, MsgId, 0, ThisWinId);
        }



        /// <summary>
        /// Mailfunktionalität
        /// </summary>
        public void SendMail()
        {
            try
            {
                // Ermitteln des MailClients
                RegistryKey mailClient = Registry.ClassesRoot.OpenSubKey(@"mailto\shell\open\command");
                // This is the default value of the mailto open command, lowercased so the client
                // checks below ignore case.
                string strMC = mailClient.GetValue("").ToString().ToLower();

                // XML mit Mailinformationen einlesen: <recipient>, <attach>, <subject>, <body>
                string sMessage = MappedMem.ReadMappedMemory();

                // The log is written before parsing, so malformed XML is still recorded.
                using (StreamWriter w = File.AppendText("i:\\quataza\\maillog.txt"))
                {
                    w.WriteLine("MailClient: " + strMC);
                    w.WriteLine("Email Parameter: " + sMessage + ";");
                }

                XmlDocument xml = new XmlDocument();
                // With no resolver, external entities and DTDs in the message are not fetched.
                xml.XmlResolver = null;
                xml.LoadXml(sMessage);
                const string domain = "mailhost.example";
                // A missing element makes [0] null and throws, and the catch reports the message
                // back through shared memory. For example, "a@x;b@y" gives two recipients.
                string[] sRecipient   = xml.GetElementsByTagName("recipient")[0].InnerText.Replace("\"", "").Replace("legacy-host.example", domain).Replace("branch-host.example", domain).Split(';');
                string[] sAttachments = xml.GetElementsByTagName("attach")[0].InnerText.Replace("\"", "").Split(';');
                string  sSubject      = xml.GetElementsByTagName("subject")[0].InnerText;
                string  sBody         = xml.GetElementsByTagName("body")[0].InnerText;
                

                if (strMC.Contains("thunderbird.exe") && (GarreTraId != GarreTraAutoSend))
                {
                    MappedMem.WriteMappedMemory("thunderbird");

                    string att = "";
                    string to = "";
                    int runner1 = 1;
                    int runner2 = 1;

                    // This joins with commas and no trailing separator, so "a;b;c" becomes
                    // "a,b,c".
                    foreach (string attachment in sAttachments)
                    {
                        att += attachment;

                        if (sAttachments.Length > 1)
                        {
                            if (sAttachments.Length != runner1)
                                att += ",";
                        }
                        runner1++;
                    }

                    foreach (string recipient in sRecipient)
                    {
                        to += recipient;

                        if (sRecipient.Length > 1)
                        {
                            if (sRecipient.Length != runner2)
                                to += ",";
                        }
                        runner2++;
                    }

                    string tbParams = @"to='" + to + "',attachment='" + att + "',subject='" + sSubject + "',body='" + sBody + "'";
                    string tbCommand = strMC.Replace("%1", tbParams);

                    using (var process = new System.Diagnostics.Process())
                    {
                        // Adding 5 keeps ".exe" plus the closing quote of a quoted path. In
                        // "c:\tb\thunderbird.exe" -compose "%1", written with the quotes, .exe
                        // starts at 18, so the first 23 characters form FileName. Because %1
                        // follows the path, the same offset also splits tbCommand.
                        int _searchval = strMC.IndexOf(".exe") + 5;
                        process.StartInfo.FileName = strMC.Substring(0, _searchval);
                        process.StartInfo.Arguments = tbCommand.Substring(_searchval);
                        process.Start();
                    }
                    this.Close();
                }
                else if (strMC.Contains("outlook.exe"))
                {
                    // The client name goes back to the caller before the mail is built.
                    MappedMem.WriteMappedMemory("outlook");

                    // Erzeuge Outlook-Instanz und hole MailItem
                    Microsoft.Office.Interop.Outlook.Application outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                    Microsoft.Office.Interop.Outlook.MailItem outlookMailItem = (MailItem)(outlookApp.CreateItem(OlItemType.olMailItem));

                    // Setze Attachments
                    foreach (string att in sAttachments)
                    {
                        // Files that do not exist are skipped without error.
                        if (!string.IsNullOrEmpty(att) && File.Exists(att))
                        {
                            outlookMailItem.Attachments.Add(att, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                        }
                    }

                    // Setze Empfänger
                    foreach (string empf in sRecipient)
                    {
                        if (!string.IsNullOrEmpty(empf))
                        {
                            outlookMailItem.Recipients.Add(empf);
                        }
                    }

                    outlookMailItem.Subject = sSubject;

                    if (GarreTraId != GarreTraAutoSend)
                    {
                        ((_MailItem)outlookMailItem).Display(System.Type.Missing);
                        // This is set after Display, so the HTMLBody read here already holds what
                        // Outlook inserted on showing the item; sBody goes in front of it.
                        outlookMailItem.HTMLBody = sBody + outlookMailItem.HTMLBody;
                    }
                    else
                    {
                        // Auto-send replaces the body and sends without showing the item.
                        outlookMailItem.HTMLBody = sBody;
                        outlookMailItem.Send();
                    }
                    this.Close();
                }
                else
                {
                    MappedMem.WriteMappedMemory("other");
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through shared memory. A message longer than the stored
                // capacity is dropped.
                MappedMem.WriteMappedMemory(ex.Message);
                this.Close();
            }
        }



    }
}
