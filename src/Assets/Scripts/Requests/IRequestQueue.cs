/*
 * Queue contract for Request objects: add, cancel singly, all or by type, look up by id, and
 * produce a trace string.
 */
using UnityEngine;
using Requests;


namespace Requests
{
	public interface IRequestQueue
	{
		bool IsBusy { get; }
		bool IsExperiencingNetworkIssues { get; }
		void Add(Request request);
		void Cancel(Request request);
		void CancelAll(bool onlyUnstarted = false);
		void CancelAll(RequestType type, bool onlyUnstarted = false);
		bool TryFind(string id, out Request r);
		string Trace();
	}
}
