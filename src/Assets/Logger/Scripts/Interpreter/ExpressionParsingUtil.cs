/*
 * Splits a call expression into its name and a typed argument array, for example
 * `GiveItem("Foo",1)` into "GiveItem" plus the string Foo and the int 1. Each argument is tried in
 * turn as a quoted string, bool, int and double, and an exception is thrown when none fits.
 */
using System;

public class ExecutionParseUtil
{
    public static void splitFunction(string exepression, out string name, out object[] parameters)
    {
        // If there is no "(", IndexOf returns -1 and the Substring call throws.
        int parameterStart = exepression.IndexOf("(");
        name = exepression.Substring(0, parameterStart).Trim();

        // Takes the text between the first "(" and the first ")".
        string paramText = exepression.Substring(parameterStart+1, exepression.IndexOf(")")-parameterStart-1);
        // Blank or whitespace-only text gives zero parameters instead of one empty one that would
        // fail to parse.
        string[] exParams = paramText.Trim().Length == 0 ? new string[0] : paramText.Split(new char[]{','});

        parameters = new object[exParams.Length];
        for (int i = 0; i < exParams.Length; i++)
        {
            parameters[i] = null;
            string parameter = exParams[i].Trim();
            // string
            if(parameter.StartsWith("\"") && parameter.EndsWith("\""))
            {
                parameter = parameter.Substring(1, parameter.Length - 2);
                parameters[i] = parameter;
            }
            else
            {
                // bool
                bool b;
                if (bool.TryParse(parameter, out b))
                {
                    parameters[i] = b;
                }
                else
                {
                    // int
                    int j;
                    // Int is tried before double, so "1" becomes an int and "1.5" becomes a
                    // double.
                    if (int.TryParse(parameter, out j))
                    {
                        parameters[i] = j;
                    }
                    else
                    {
                        // double
                        double d;
                        if (double.TryParse(parameter, out d))
                        {
                            parameters[i] = d;
                        }
                    }
                }
            }
            // A null here means no type matched.
            if (parameters[i] == null)
            {
                throw new Exception("Can't parse parameter: " + parameter);
            }
        }
    }
}
