/*
 * Runs a command against a panel's web API from the command line and prints the result. It posts
 * form fields to api.ashx beside the given URL, first with the command "alive" to check the
 * credentials and id, then again with the real command and its options. Both requests share one
 * field collection, so the credentials and id carry over. Each failure point maps to a distinct
 * exit code: 1 for missing arguments, 2 for a failed alive check, 3 for a failed command, 0 for
 * success.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace uget
{
    class Program
    {
        static int Main(string[] args)
        {
            //args[0] URL
            //args[1] username
            //args[2] password
            //args[3] serverID
            //args[4] command
            //args[5] option1
            //args[6] option2
            //args[7] option3

            string AppName = "UGCC API Helper v1.03";
            // GetUpperBound(0) is the last index, so this catches fewer than five arguments.
            if (args.GetUpperBound(0) < 4)
            {

                Console.WriteLine(AppName);
                Console.WriteLine("Missing arguments.\nSyntax:  uget \"url\" \"username\" \"password\" server-or-other-id command option1 option2 option3");
                Console.WriteLine("Any arguments with spaces will need to be enclosed in \" \"");

                Console.WriteLine("URL, username, password, id, and command are required");
                Console.WriteLine("\n\nurl=Entire URL to panel i.e. http://panel.example");
                return 1;
            }

            string url = args[0];
            string username = args[1];
            string password = args[2];
            string serverid = args[3];
            string command = args[4];

            string option1 = "";
            string option2 = "";
            string option3 = "";

            // Options left out of the command line stay empty strings.
            if (args.Length > 5)
            {
                option1 = args[5];
            }
            if (args.Length > 6)
            {
                option2 = args[6];
            }
            if (args.Length > 7)
            {
                option3 = args[7];
            }

            WebClient wc = new WebClient();
            string responsedata = "";

            NameValueCollection NVC = new NameValueCollection();

            wc.BaseAddress = url;

            #region check login
            try
            {
                NVC.Add("u", username);
                NVC.Add("p", password);
                NVC.Add("i", serverid);
                NVC.Add("c", "alive");

                responsedata = Encoding.UTF8.GetString(wc.UploadValues(new Uri(new Uri(url), "api.ashx"), NVC));
            }
            catch (Exception ex)
            {
                // The exception text becomes the response, so the check below reports it like a
                // panel error.
                responsedata = "ERROR:  " + ex.Message;
            }

            // The marker may appear anywhere in the response, not just at its start.
            if (!(responsedata.Contains("OK:")))
            {
                Console.WriteLine("Panel returned an error or no response.  Wrong URL, username/password? Panel is down?");
                if (responsedata != "") Console.WriteLine("Returned response:  " + responsedata);
                return 2;
            }


            #endregion

            #region command response

            responsedata = "";

            try
            {
                // The indexer replaces "alive"; Add would append a second value to the "c" key
                // instead.
                NVC["c"] = command;

                // Lowercasing makes command matching case-insensitive.
                switch (command.ToLower())
                {
                    case "newuser":
                        // o1 is sent even when empty, and o2 only when given.
                        NVC.Add("o1", option1);
                        if (option2 != "") NVC.Add("o2", option2);
                        break;
                    case "updatedbserver":
                    case "updatedbuser":
                        // Both options are sent even when empty.
                        NVC.Add("o1", option1);
                        NVC.Add("o2", option2);
                        break;
                    case "install":
                        NVC.Add("o1", option1);
                        NVC.Add("o2", option2);
                        NVC.Add("o3", option3);
                        break;
                    default:
                        // Unknown commands pass along only the options that were actually given.
                        if (!string.IsNullOrEmpty(option1)) NVC.Add("o1", option1);
                        if (!string.IsNullOrEmpty(option2)) NVC.Add("o2", option2);
                        if (!string.IsNullOrEmpty(option3)) NVC.Add("o3", option3);
                        break;
                }

                responsedata = Encoding.UTF8.GetString(wc.UploadValues(new Uri(new Uri(url), "api.ashx"), NVC));
            }
            catch (Exception ex)
            {
                responsedata = "ERROR: " + ex.Message;
            }


            if (!(responsedata.Contains("OK:")))
            {
                Console.WriteLine("Panel returned an error response.");
                if (responsedata != "") Console.WriteLine(responsedata);
                return 3;
            }
            else
            {
                // This prints what follows the "OK:" marker and its spaces, so "OK:  done" prints as "done".
                Console.WriteLine(responsedata.Substring(responsedata.IndexOf("OK:", StringComparison.Ordinal) + 3).TrimStart(' '));
            }


            #endregion

            // The success exit code follows the printed result.
            return 0;
        }
    }
}
