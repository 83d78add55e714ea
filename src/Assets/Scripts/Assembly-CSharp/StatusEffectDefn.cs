using System;
using System.Text;
using UnityEngine;

namespace Battle
{
	//Structure for storing Status Effect Data defined in the BattleDancer Sheet
	public class StatusEffectDefn
	{
		public const string NodeName = "sed";

		public readonly StatusEffectType Type;
		public readonly string Name;
		public readonly int ExecutionOrder;
		private readonly bool isFullDefn;
		//A string with contents like "key:value|key2:value2|key3:value3 etc.
		private readonly ParameterCollection parameters = new ParameterCollection();
		//Parameter keys
		private const string DurationParameterKey = "dur";
		/// <summary>
		/// A duration of -1 marks the effect as permanent.
		/// </summary>
		public const int DurationForPermanency = -1;

		//If this gets a value greater than 0 then this status effect will only be triggered 
		//for as many number of times a trigger condition is being met
		public int Duration
		{
			// Both constructors write "dur", so on any instance this comes from the stored
			// parameter. The -1 fallback applies only if the key is absent.
			get
			{
				if(this.parameters.HasKey(DurationParameterKey))
				{
					return int.Parse(this.parameters[DurationParameterKey]);
				}
				else
				{
					return DurationForPermanency;
				}
			}
		}

		/// <summary>
		/// Initialization of structurefor creating a status effect 
		/// </summary>
		/// <param name="type">Type of the Status Effect</param>
		/// <param name="duration"> Total number of battle rounds the Status Effect must last</param>
		/// <param name="parameters">Any additional parameters to modify/customise status Effect</param>
		public StatusEffectDefn(StatusEffectType type, int duration = DurationForPermanency, string parameters = null)
		{
			this.Type = type;

			// The parameter string is merged first and "dur" is written afterwards, so a "dur"
			// inside the string is always replaced by the duration argument.
			this.parameters.UpdateParameters(parameters);

			//Duration
			this.parameters[DurationParameterKey] = duration.ToString();

			isFullDefn = false;
		}

		//convert the definition in to an XML node that can be sent to the server
		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("key", this.Type.ToString());

			string parameters = this.parameters.ToString();

			if (!String.IsNullOrEmpty(parameters))
			{
				node.SetAttribute("par", parameters);
			}

			// "nam" and "exe" are written only for definitions built by FromXml.
			if (isFullDefn)
			{
				if (!string.IsNullOrEmpty(this.Name))
					node.SetAttribute("nam", this.Name);

				node.SetAttribute("exe", this.ExecutionOrder.ToString());
			}

			return node;
		}

		private StatusEffectDefn(StatusEffectType type, string name, int executionOrder) : this(type)
		{
			// Name is the display name from ToName, so DefensiveBubble is stored as "Shield".
			this.Name = type.ToName();
			this.ExecutionOrder = executionOrder;
			isFullDefn = true;
		}

		/// <summary>
		/// Imports a status effect definition from an xml node
		/// </summary>
		public static StatusEffectDefn FromXml(XMLNode n)
		{
			if (n == null)
				return null;

			if (n.ElementName != NodeName)
				return null;
			try
			{
				// An unknown key logs the exception and yields null. A missing "exe" becomes 0,
				// and the duration is the permanent default.
				return new StatusEffectDefn(StringUtil.ParseEnum<StatusEffectType>(n.GetString("key")), n.GetString("nam"), n.GetInteger("exe", 0));
			}
			catch(Exception exc)
			{
				Debug.LogException(exc);
				return null;
			}
		}
	}
}
