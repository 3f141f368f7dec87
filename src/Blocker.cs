/*
 * Serializable data record pairing a domain with base and contingent frequencies and two fight
 * actions.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[Serializable]
public class Blocker
{
		public string Domain;
		public float BaseFrequency;
		public float ContingentFrequency;
		public FightAction Action;
		public FightAction CounterAction;
		public bool MachineOnly;
}
