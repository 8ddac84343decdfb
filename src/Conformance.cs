/*
 * Replays recorded rule scenarios on one shared Engine and compares its state with the expected
 * snapshots. Run starts each test from its seed and difficulty, checks the opening state, then
 * applies each step's command, validates and compares again. The first mismatch or exception stops
 * the run, and the result is saved to a file and shown.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.IO; using System.Windows.Forms;
namespace GenesisBoard {
 internal static class Conformance {
  /// <summary>
  /// Compares deserialized JSON structurally: both null counts as equal, dictionaries must match
  /// key by key, and sequences element by element in order. Strings are tested before IEnumerable
  /// so they are not compared character by character, and other values are compared as decimals, so
  /// 2 and 2.0 are equal.
  /// </summary>
  static bool Same(object a,object b){if(a==null||b==null)return a==b;
   if(a is IDictionary<string,object> && b is IDictionary<string,object>){var da=(IDictionary<string,object>)a;var db=(IDictionary<string,object>)b;return da.Count==db.Count&&da.All(k=>db.ContainsKey(k.Key)&&Same(k.Value,db[k.Key]));}
   if(a is string || b is string) return object.Equals(a,b); if(a is bool || b is bool) return object.Equals(a,b);
   if(a is IEnumerable && b is IEnumerable){var aa=((IEnumerable)a).Cast<object>().ToArray();var bb=((IEnumerable)b).Cast<object>().ToArray();return aa.Length==bb.Length&&aa.Select((v,i)=>Same(v,bb[i])).All(v=>v);}return Convert.ToDecimal(a)==Convert.ToDecimal(b);
  }
  /// <summary>
  /// Drops log, reason, result and pending, so those keys never affect a comparison.
  /// </summary>
  static object Snapshot(Engine e){var d=(Dictionary<string,object>)e.Json.DeserializeObject(e.Export());foreach(string k in new[]{"log","reason","result","pending"})d.Remove(k);return d;}
  public static void Run(string dir){ string msg; try{ var e=new Engine(Path.Combine(dir,"data.json")); var tests=(object[])e.Json.DeserializeObject(File.ReadAllText(Path.Combine(dir,"conformance.json"))); int count=0;
    foreach(object item in tests){ var test=(Dictionary<string,object>)item; e.Start(Convert.ToUInt32(test["seed"]),(string)test["difficulty"],"solo");
     if(!Same(Snapshot(e),test["initial"])) throw new Exception("Opening state differs.");
     // Count includes steps only, so a mismatch reports the zero-based index of the step across
     // all tests.
     foreach(object sitem in (object[])test["steps"]){ var step=(Dictionary<string,object>)sitem; var c=(object[])step["command"]; switch((string)c[0]){case "move":e.Move(Convert.ToInt32(c[1]));break;case "roll":e.Test(Convert.ToInt32(c[1]),Convert.ToInt32(c[2]),(bool)c[3],(bool)c[4]);break;case "relic":e.Relic(Convert.ToInt32(c[1]));break;case "settle":e.Settle();break;case "recover":e.Recover();break;case "resupply":e.Resupply();break;case "end":e.End();break;default:throw new Exception("Unknown test command.");} e.Validate(e.S); if(!Same(Snapshot(e),step["expected"])) throw new Exception("State mismatch after check "+count+" / "+c[0]); count++; }
    }
    // Reached only if every comparison passed.
    msg="PASS: "+count+" native rule states match the web fixtures across all three difficulties.";
  }catch(Exception ex){msg="FAILED: "+ex.Message;} File.WriteAllText(Path.Combine(dir,"native-rule-check-results.txt"),msg); MessageBox.Show(msg,"Genesis Code native rule checks");
 }
}}
