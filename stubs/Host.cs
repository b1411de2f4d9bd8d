// Stand-in for the host program, which can't be had here: it loads the subassembly from its own
// folder, creates the class by its full name and calls the methods named on its command line.
using System;
using System.IO;
using System.Reflection;

class Host
{
    static void Main(string[] args)
    {
        string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Assembly subassemblyAssembly = Assembly.LoadFrom(Path.Combine(folder, "RStO12_Tafel_1_Zeile_2_3_V2020.dll"));
        Type type = subassemblyAssembly.GetType("Subassembly.RStO12_Tafel_1_Zeile_2_3_V2020", true);
        object subassembly = Activator.CreateInstance(type);
        foreach (string methodName in args)
        {
            type.GetMethod(methodName).Invoke(subassembly, null);
        }
    }
}
