// Replacement for the EPANET toolkit's C# interface (namespace Epanet), which is not served: only the members the
// project calls, with the toolkit's values for the enums. Every call is handed on to the EPANET engine of the npm
// package epanet-js, run by Node.js (engine.cjs beside this file); the engine computes every number.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Epanet
{
    public enum CountType { Node = 0, Tank = 1, Link = 2, Pattern = 3, Curve = 4, Control = 5, Rule = 6 }

    public enum NodeType { Junction = 0, Reservoir = 1, Tank = 2 }

    public enum LinkType { CVPipe = 0, Pipe = 1, Pump = 2, PRV = 3, PSV = 4, PBV = 5, FCV = 6, TCV = 7, GPV = 8 }

    public enum NodeValue
    {
        Elevation = 0, BaseDemand = 1, Pattern = 2, Emitter = 3, InitQual = 4, SourceQual = 5, SourcePat = 6, SourceType = 7,
        TankLevel = 8, Demand = 9, Head = 10, Pressure = 11, Quality = 12, SourceMass = 13, InitVolume = 14, MixModel = 15,
        MixZoneVol = 16, TankDiam = 17, MinVolume = 18, VolCurve = 19, MinLevel = 20, MaxLevel = 21, MixFraction = 22, TankKBulk = 23
    }

    public enum LinkValue
    {
        Diameter = 0, Length = 1, Roughness = 2, MinorLoss = 3, InitStatus = 4, InitSetting = 5, KBulk = 6, KWall = 7,
        Flow = 8, Velocity = 9, HeadLoss = 10, Status = 11, Setting = 12, Energy = 13
    }

    public static class UnsafeNativeMethods
    {
        static Process engine;

        /// <summary>The folder of engine.cjs and node_modules: EPANET_JS_DIR, else the folder this library was built from.</summary>
        static string EngineDirectory =>
            Environment.GetEnvironmentVariable("EPANET_JS_DIR")
            ?? typeof(UnsafeNativeMethods).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "EngineDirectory").Value;

        static string[] Call(string name, params object[] args)
        {
            if (engine == null || engine.HasExited)
            {
                var start = new ProcessStartInfo("node", "engine.cjs")
                {
                    WorkingDirectory = EngineDirectory, UseShellExecute = false, RedirectStandardInput = true,
                    RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = new UTF8Encoding(false)
                };
                engine = Process.Start(start);
                engine.ErrorDataReceived += (o, e) => { };
                engine.BeginErrorReadLine();
                engine.StandardInput.NewLine = "\n";
                engine.StandardInput.AutoFlush = true;
            }
            engine.StandardInput.WriteLine(string.Join("\t", new[] { name }.Concat(args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)))));
            string answer = engine.StandardOutput.ReadLine() ?? "ERR\t1\tthe engine stopped";
            return answer.Split('\t');
        }

        /// <summary>0 when the engine did the call, else its error code.</summary>
        static int Code(string[] answer) => answer[0] == "OK" ? 0 : int.Parse(answer[1], CultureInfo.InvariantCulture);

        static float Single(string[] answer, int index) =>
            answer[0] == "OK" ? (float)double.Parse(answer[index], CultureInfo.InvariantCulture) : 0f;

        static int Integer(string[] answer, int index) =>
            answer[0] == "OK" ? (int)double.Parse(answer[index], CultureInfo.InvariantCulture) : 0;

        public static int ENopen(string inpFile, string rptFile, string outFile) => Code(Call("ENopen", Path.GetFullPath(inpFile), string.IsNullOrEmpty(rptFile) ? "" : Path.GetFullPath(rptFile), outFile ?? ""));
        public static int ENopenH() => Code(Call("ENopenH"));
        /// <summary>The callers pass SaveOptions.None from files that import System.Xml.Linq, so the flag comes in that
        /// type: None (0) neither saves the hydraulics nor re-initialises the flows.</summary>
        public static int ENinitH(System.Xml.Linq.SaveOptions saveFlag) => Code(Call("ENinitH", (int)saveFlag));
        public static int ENrunH(out int time) { var a = Call("ENrunH"); time = Integer(a, 1); return Code(a); }
        public static int ENnextH(out int tStep) { var a = Call("ENnextH"); tStep = Integer(a, 1); return Code(a); }
        public static int ENreport() => Code(Call("ENreport"));
        public static int ENcloseH() => Code(Call("ENcloseH"));
        public static int ENclose() => Code(Call("ENclose"));
        public static int ENgetcount(CountType countCode, out int count) { var a = Call("ENgetcount", (int)countCode); count = Integer(a, 1); return Code(a); }
        public static int ENgetlinknodes(int index, out int fromNode, out int toNode)
        {
            var a = Call("ENgetlinknodes", index);
            fromNode = Integer(a, 1);
            toNode = Integer(a, 2);
            return Code(a);
        }
        public static int ENgetcoord(int index, out float x, out float y)
        {
            var a = Call("ENgetcoord", index);
            x = Single(a, 1);
            y = Single(a, 2);
            return Code(a);
        }
        public static int ENgetnodevalue(int index, NodeValue code, out float value) { var a = Call("ENgetnodevalue", index, (int)code); value = Single(a, 1); return Code(a); }
        public static int ENgetlinkvalue(int index, LinkValue code, out float value) { var a = Call("ENgetlinkvalue", index, (int)code); value = Single(a, 1); return Code(a); }
        public static int ENgetlinktype(int index, out LinkType type) { var a = Call("ENgetlinktype", index); type = (LinkType)Integer(a, 1); return Code(a); }
        public static int ENgetnodetype(int index, out NodeType type) { var a = Call("ENgetnodetype", index); type = (NodeType)Integer(a, 1); return Code(a); }
        public static int ENgetnodeid(int index, StringBuilder id)
        {
            var a = Call("ENgetnodeid", index);
            id.Clear();
            if (a[0] == "OK") id.Append(a[1]);
            return Code(a);
        }
    }
}
