/*
 * Carries an error reply, with a message, a list of errors and a numeric code, and renders it as
 * multi-line text with Polish labels. The code is always written, while the message and errors
 * appear only when present.
 */
using System.Collections.Generic;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    public class BadRequest
    {
        public string Message { get; set; }
        public List<string> Errors { get; set; }
        public short Code { get; set; }


        public override string ToString()
        {
            string s = string.Empty;
            if (!string.IsNullOrEmpty(Message)) s += $"Wiadomość: {Message}\n";
            s += $"Kod: {Code}\n";
            if (Errors != null)
            {
                s += $"Błędy: [\n";
                foreach (var error in Errors)
                {
                    s += error + "\n";
                }
                s += $"]";
            }
            return s;
        }
    }
}
