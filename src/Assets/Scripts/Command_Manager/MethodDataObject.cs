// A command or condition line parsed by Utils.ConvertStringToMethod: the method found, its converted arguments, or the errors.
using System.Collections.Generic;
using System.Reflection;

public class MethodDataObject
{
	public MethodInfo Method;
	public object[] Arguments;
	public readonly List<string> Errors = new List<string>();

	public bool IsValid { get { return Method != null && Errors.Count == 0; } }

	public object Execute(object target)
	{
		return IsValid ? Method.Invoke(Method.IsStatic ? null : target, Arguments) : null;
	}
}
