/*
 * Batches user-update transaction elements into one transaction across nested Start/End pairs, and
 * hands it to Send when the outermost End is reached. Only one transaction may await a server
 * response at a time. Others wait in a FIFO queue that Update and OnResponse drain. Update also
 * times the outstanding transaction: it raises a network-issue flag after 12 seconds and drops the
 * SmartFox connection after 20, then stops checking until Discard resets everything.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;
using ResistanceAcademy;

namespace Requests
{
	public class UpdateUserTransactionStack
	{
		private const float SendTimeoutInSeconds = 20f;
		private const float NetworkIssuesTimeoutInSeconds = 12f;

		public bool IsExperiencingNetworkIssues { get; private set; }

		/// <summary>
		/// True while elements are being gathered or while a sent transaction still has no
		/// response.
		/// </summary>
		public bool HasTransactionInProgress { get { return activeTransaction != null || IsWaitingOnServer; } }
		private string LastTransactionDebugName
		{
			get
			{
				return currTransactionStackDebugNames.Count > 0 ? currTransactionStackDebugNames[currTransactionStackDebugNames.Count - 1] : "None";
			}
		}

		public bool IsWaitingOnServer
		{
			get
			{
				return transactionAwaitingResponse != null;
			}
		}

		private Queue<UpdateUserTransaction> transactionSendQueue;
		private float lastTransactionSendTime;
		private UpdateUserTransaction transactionAwaitingResponse;

		private UpdateUserTransaction activeTransaction;
		private int currTransactionStackDepth;
		private List<string> currTransactionStackDebugNames;

		/// <summary>
		/// Set after a timeout or a failed response disconnects, so the disconnect is not repeated
		/// every frame; only Discard clears it.
		/// </summary>
		private bool hasGivenUp;

		public UpdateUserTransactionStack()
		{

			this.transactionAwaitingResponse = null;
			this.transactionSendQueue = new Queue<UpdateUserTransaction>();

			this.activeTransaction = null;
			this.currTransactionStackDepth = 0;
			this.currTransactionStackDebugNames = new List<string>();

			this.hasGivenUp = false;
		}

		internal void Update()
		{
			// send the next queued transaction if not waiting for a transaction confirmation and it is able to send
			if (this.transactionSendQueue.Count > 0 && this.transactionAwaitingResponse == null && this.transactionSendQueue.Peek().IsAbleToSend)
			{
				Send(this.transactionSendQueue.Dequeue());
			}

			// Recomputed every frame; it stays false while nothing is awaited or after giving up.
			IsExperiencingNetworkIssues = false;
			if (transactionAwaitingResponse == null)
			{
				return;
			}

			if (hasGivenUp)
			{
				return;
			}

			// Time since the awaited send. For example, 15 seconds raises the flag without
			// disconnecting, and 20 or more disconnects.
			float noProgressInSeconds = Time.unscaledTime - lastTransactionSendTime;
			IsExperiencingNetworkIssues = noProgressInSeconds >= NetworkIssuesTimeoutInSeconds;

			if (noProgressInSeconds < SendTimeoutInSeconds)
			{
				return;
			}

			Debug.LogError("[Transactions] Timed while waiting to send transaction=" + transactionAwaitingResponse.DebugName + ", killing connection");
			GameCore.Instance.SmartFox.Disconnect();
			hasGivenUp = true;
		}

		/// <summary>
		/// Each Start must be matched by an End. Nested Starts share the first call's transaction
		/// and only push a name and raise the depth. A null sf returns false before any state
		/// changes.
		/// </summary>
		public bool Start(SmartFox sf, string debugTransactionName, Transaction.ExtraResponseHandler callback = null)
		{
			if (sf == null)
			{
				return false;
			}

			currTransactionStackDebugNames.Add(debugTransactionName);

			currTransactionStackDepth++;
			if (currTransactionStackDepth <= 1)
			{
				Log.TrackInfo("Transactions", "Starting new transaction=" + debugTransactionName + " at depth=" + currTransactionStackDepth);
			}

			if (activeTransaction == null)
			{
				// Later Starts never create a transaction, so only the outermost call's sf and
				// name reach the constructor.
				activeTransaction = new UpdateUserTransaction(sf, OnResponse, debugTransactionName);
			}

			// adding a new callback to a transaction stack gives precedence to the latest transaction to be updated
			if (callback != null)
			{
				activeTransaction.OnExtraResponse += callback;
			}

			return true;
		}

		/// <summary>
		/// An element added outside any Start/End is wrapped in its own one-element "Unknown"
		/// transaction and is sent or queued at once. Returns true even when AddElement rejects the
		/// element. It returns false only for a null element or when no transaction can be started.
		/// </summary>
		public bool Add(SmartFox sf, TransactionElement e)
		{
			if (e == null)
			{
				return false;
			}

			bool addNewTransaction = false;

			if (activeTransaction == null)
			{
				addNewTransaction = true;
				Debug.LogWarning("[Transactions] Starting an unaccounted for transaction!");
				bool forceStartTransaction = Start(sf, "Unknown");
				if (!forceStartTransaction)
				{
					Debug.LogError("[Transactions] Transaction element " + e.GetType().Name + " was not added, could not begin new transaction" + "\n" + e);
					return false;
				}
			}

			// remove any active elements if the element to be added supersedes them
			activeTransaction.RemoveAnySupersededBy(e);

			if (!activeTransaction.AddElement(e))
			{
				Debug.LogError("[Transactions] Failed to add element=" + e.GetType().Name + " to transaction=" + LastTransactionDebugName + " at depth=" + currTransactionStackDepth);
			}

			if (addNewTransaction)
			{
				End("Unknown");
			}

			return true;
		}

		/// <summary>
		/// Removes the first matching name, not necessarily the last one pushed. At depth zero or
		/// below, a non-empty transaction goes to Send, an empty one is dropped, and the stack
		/// resets. For example, Start A, Start B, End B sends nothing; End A then sends the
		/// combined elements.
		/// </summary>
		public bool End(string debugTransactionName)
		{
			if (activeTransaction == null)
			{
				Debug.LogError("[Transactions] A transaction was ended without a transaction being started");
				return false;
			}

			currTransactionStackDebugNames.Remove(debugTransactionName);

			currTransactionStackDepth--;
			if (currTransactionStackDepth < 0)
			{
				Debug.LogError("[Transactions] A transaction was ended more times than a transaction was started");
			}

			if (currTransactionStackDepth <= 0)
			{
				if (activeTransaction.ElementCount <= 0)
				{
					Debug.Log("[Transactions] Ending and ignoring empty transaction=" + debugTransactionName);
				}
				else
				{
					Send(activeTransaction);
				}

				currTransactionStackDepth = 0;
				currTransactionStackDebugNames.Clear();
				activeTransaction = null;
			}

			return true;
		}

		/// <summary>
		/// Also clears hasGivenUp, so timeout checks resume with the next send.
		/// </summary>
		public void Discard()
		{
			transactionSendQueue.Clear();
			transactionAwaitingResponse = null;

			activeTransaction = null;
			currTransactionStackDepth = 0;
			currTransactionStackDebugNames.Clear();

			hasGivenUp = false;
		}

		/// <summary>
		/// Each End lowers the depth by one, so this runs once per open level until the transaction
		/// is sent or dropped.
		/// </summary>
		public void Debug_ForceEnd()
		{
			while (this.activeTransaction != null)
			{
				this.End("Debug_ForceEnd");
			}
		}

		public string Trace()
		{
			StringBuilder sb = new StringBuilder();
			if (activeTransaction != null)
			{
				sb.AppendFormat("Current transaction: {0} ({1:F1}KB)", activeTransaction.DebugName, activeTransaction.SizeInBytes / 1000f);
				sb.AppendFormat("\nElement count = {0}", activeTransaction.ElementCount);
				sb.AppendFormat("\nDepth = {0}", currTransactionStackDepth);
				foreach (TransactionElement e in activeTransaction.Elements)
				{
					sb.AppendFormat("\n   {0}", e.ElementType);
				}
				sb.AppendFormat("\nNames in stack:");
				foreach (string n in currTransactionStackDebugNames)
				{
					sb.AppendFormat("\n   {0}", n);
				}
			}
			else
			{
				sb.Append("No current transaction");
			}

			string awaitingName = transactionAwaitingResponse == null ? "none" : transactionAwaitingResponse.DebugName;
			float awaitingTimeLeft = transactionAwaitingResponse == null ? 0 : SendTimeoutInSeconds - (Time.unscaledTime - lastTransactionSendTime);
			long awaitingSizeInBytes = transactionAwaitingResponse == null ? 0 : transactionAwaitingResponse.SizeInBytes;
			sb.AppendFormat("\nAwaiting response for: {0} ({1:F1}s until timeout, {2:F1}KB)\n", awaitingName, awaitingTimeLeft, awaitingSizeInBytes / 1000f);

			sb.AppendFormat("\nSend queue length = " + transactionSendQueue.Count);
			int count = 0;
			foreach (UpdateUserTransaction t in transactionSendQueue)
			{
				sb.AppendFormat("\n     [{0}] {1}", count, t.DebugName);
				count++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Sends at once only when nothing awaits a response and the transaction reports it can
		/// send; otherwise it joins the back of the queue. A send that returns false is logged and
		/// dropped, not queued.
		/// </summary>
		private void Send(UpdateUserTransaction transaction)
		{
			if (transaction == null)
			{
				return;
			}

			if (transaction.ElementCount <= 0)
			{
				return;
			}

			if (transactionAwaitingResponse == null && transaction.IsAbleToSend)
			{
				bool successfullySent = transaction.Send(null);
				if (successfullySent)
				{
					string sentMessage = string.Format("Sent transaction={0} with {1} element(s) ({2:F1}KB)", transaction.DebugName, transaction.ElementCount, transaction.SizeInBytes / 1000f);
					Log.TrackInfo("Transactions", sentMessage);

					// log transaction elements
					int count = 0;
					foreach (TransactionElement e in transaction.Elements)
					{
						Log.TrackInfo("Transactions", "Sent element " + count + "=\n" + e);
						count++;
					}

					transactionAwaitingResponse = transaction;
					// Starts the timeout window checked in Update.
					lastTransactionSendTime = Time.unscaledTime;
				}
				else
				{
					Debug.LogError(string.Format("[Transactions] Failed to send transaction={0} with {1} element(s) to server ({2:F1}KB)", transaction.DebugName, transaction.ElementCount, transaction.SizeInBytes / 1000f));
				}
			}
			else
			{
				string queuedMessage = "Queueing up transaction=" + transaction.DebugName + " with " + transaction.ElementCount + " element(s)";
				Log.TrackInfo("Transactions", queuedMessage);
				transactionSendQueue.Enqueue(transaction);
			}
		}

		/// <summary>
		/// Passed to every transaction this stack creates. A failure disconnects and leaves the
		/// failed transaction as awaited, so nothing more is sent until Discard.
		/// </summary>
		private void OnResponse(TransactionResponse response)
		{
			if (!response.Success)
			{
				Debug.LogError("[Transactions] Server responded with failure while processing transaction=" + response.Transaction.DebugName + ", killing connection");
				GameCore.Instance.SmartFox.Disconnect();
				hasGivenUp = true;
				return;
			}

			if (transactionAwaitingResponse != null)
			{
				string respondedMessage = string.Format("Received response to transaction={0} with {1} element(s) ({2:F1}KB)", transactionAwaitingResponse.DebugName, transactionAwaitingResponse.ElementCount, transactionAwaitingResponse.SizeInBytes / 1000f);
				Log.TrackInfo("Transactions", respondedMessage);
				transactionAwaitingResponse = null;
			}

			if (transactionSendQueue.Count > 0)
			{
				// A dequeued transaction that still cannot send goes back to the end of the queue
				// through Send.
				Send(transactionSendQueue.Dequeue());
			}
		}
	}

}
