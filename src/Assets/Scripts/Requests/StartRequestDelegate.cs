/*
 * A parameterless callback that returns a UnityEngine WWW instance.
 */
using UnityEngine;

namespace Requests
{
	public delegate WWW StartRequestDelegate();
}
