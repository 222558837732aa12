/*
 * Holds one error notification as plain read/write string properties: its own ID, the addressee
 * email, machine identifier, job name, report file path, subject and HTML body.
 */
using System;

namespace CyteBex
{
    public class bbnotification
    {
        private string idme;
        private string email;
        private string machineGUI;
        private string jName;
        private string filename;
        private string subject;
        private string htmlbody;


        /// <summary>
        /// Each instance gets a fresh GUID string as its Idme. External compares it with
        /// MainWindow.theErrorNotificationID to find which queued report a post success belongs to.
        /// </summary>
        public bbnotification()
        {
            Idme = Guid.NewGuid().ToString();
        }

        public string Idme
        {
            get { return idme; }
            set { idme = value;}
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string MachineGUI
        {
            get { return machineGUI; }
            set { machineGUI = value; }
        }

        public string JName
        {
            get { return jName; }
            set { jName = value; }
        }

        /// <summary>
        /// Path of the XML report. External moves this file and its HTML twin, found by replacing
        /// .xml with .html, into the processed folder after a successful post.
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public string HTMLBody
        {
            get { return htmlbody; }
            set { htmlbody = value; }
        }

    }
}
