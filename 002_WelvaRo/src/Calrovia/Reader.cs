/*
 * Opens a JSON file, reads the number at balance_m2.B.ren, prints it through ToText and then waits
 * for a key press.
 */
using System;
using System.IO;
using EpNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Calrovia
{
    public class Reader
    {
        public void Read(string path)
        {
            using (var lector = new JsonTextReader(new StreamReader(path)))
                Console.WriteLine(((double)JObject.ReadFrom(lector)["balance_m2"]["B"]["ren"]).ToText());
           
           
            Console.ReadKey();
        }
    }
}
