/*
 * Creates a high-importance Outlook appointment from command-line words and, if a recipient is
 * given, forwards it as a vCalendar mail. The appointment is saved before the optional forward is
 * built and sent.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
 


namespace addkalender
{
    class Program
    {
        static void Main(string[] args)
        {
            // With fewer than six arguments nothing is created and the program exits silently.
            if (args.Length >= 6)
            {
                // An argument containing a space splits into extra pieces here and shifts every
                // later field.
                String argumen = String.Join(" ", args);
                String[] pecah = argumen.Split(' ');
                String tglmulai = pecah[0];
                String tglselesai = pecah[1];
                String pemilik = pecah[2];
                String docnum = pecah[3];
                String notes = pecah[4];
                String tempat = pecah[5];
                // The seventh word is optional, and a single space stands for no recipient.
                String alamat = pecah.Length > 6 ? pecah[6] : " ";
               
                // Underscores stand in for spaces, so "Main_Hall" becomes "Main Hall". The address
                // and dates are left unchanged.
                pemilik = pemilik.Replace("_", " ");
                docnum = docnum.Replace("_", " ");
				notes = notes.Replace("_", " ");
				tempat = tempat.Replace("_", " ");

                Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.AppointmentItem appt = (AppointmentItem)outlook.CreateItem(OlItemType.olAppointmentItem);
               
                appt.Subject = docnum+" ("+pemilik+")";
                appt.Body = notes;
                appt.Location = tempat;
                // An unparsable date throws here, before Save, so no appointment is stored.
                appt.Start = Convert.ToDateTime(tglmulai);
                appt.End = Convert.ToDateTime(tglselesai);
                appt.ReminderSet = true;
                appt.ReminderMinutesBeforeStart = 15;
                appt.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                appt.BusyStatus = Microsoft.Office.Interop.Outlook.OlBusyStatus.olBusy;
                appt.Save();

                // "@" is treated the same as an omitted address.
                if (alamat == "@")
                {
                    alamat = " ";
                }

                if (alamat != " ")
                {
                    MailItem sentMail = appt.ForwardAsVcal();
                    sentMail.To = alamat;
                    sentMail.Subject = docnum;
                    sentMail.Body = notes + tempat;
                    sentMail.Send();
                }

                

            } 
        }
    }
}
