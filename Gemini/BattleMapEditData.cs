/*
 * Stores one editable battle map as a Unity asset. It wraps a serialized BattleMapData and exposes
 * its node, edge, event and environment lists as enumerables. The Add helpers append a new default
 * entry and return it so the caller can fill it in, and the Remove helpers and Clear shrink the
 * lists.
 */
namespace Gemini
{
	using Gemini.Resource;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	using GeServerAgent.Model.Entity.Define;
	using GeServerAgent.Model.Entity.ViewModel;
	using GeServerAgent.Model.Entity.ViewModel.BattleMap;

	[CreateAssetMenu(menuName = "Gemini/BattleMapEditData")]
	public class BattleMapEditData : ScriptableObject
	{
		/// <summary>
		/// Serialized so that edits made through the helpers are saved with the asset.
		/// </summary>
		[SerializeField]
		private BattleMapData data = new BattleMapData() ;
		public bool IsUseNewPathFinding = true;

		public BattleMapData Data => data;

		public IEnumerable<BattleMapData.NodeData> Nodes => data.NodeList;

		public IEnumerable<BattleMapData.EdgeData> Edges => data.EdgeList;

		public IEnumerable<BattleMapData.EventData> Events => data.EventList;

		public IEnumerable<BattleMapData.EnvironmentData> Environments => data.EnvironmentList;

		public BattleMapData.NodeData AddNode()
		{
			var node = new BattleMapData.NodeData();
			data.NodeList.Add(node);
			return node;
		}

		public BattleMapData.EdgeData AddEdge()
		{
			var edge = new BattleMapData.EdgeData();
			data.EdgeList.Add(edge);
			return edge;
		}

		public BattleMapData.EventData AddEvent(BattleMapEventType eventType)
		{
			var ev = new BattleMapData.EventData(eventType);
			data.EventList.Add(ev);
			return ev;
		}

		public BattleMapData.EnvironmentData AddEnvironment()
		{
			var ev = new BattleMapData.EnvironmentData();
			data.EnvironmentList.Add(ev);
			return ev;
		}


		/// <summary>
		/// Removes every node the predicate matches, not just the first. Edges and events are left
		/// as they are.
		/// </summary>
		public void RemoveNode(Predicate<BattleMapData.NodeData> pred)
		{
			data.NodeList.RemoveAll(pred);
		}

		public void RemoveEdge(Predicate<BattleMapData.EdgeData> pred)
		{
			data.EdgeList.RemoveAll(pred);
		}

		public void RemoveEvent(Predicate<BattleMapData.EventData> pred)
		{
			data.EventList.RemoveAll(pred);
		}

		/// <summary>
		/// Removes by position, unlike the other Remove methods, which match by predicate.
		/// </summary>
		public void RemoveEnvironment(int index)
		{
			data.EnvironmentList.RemoveAt(index);
		}

		/// <summary>
		/// Empties nodes, edges and events only. The environment list is kept as it is.
		/// </summary>
		public void Clear()
		{
			data.NodeList.Clear();
			data.EdgeList.Clear();
			data.EventList.Clear();
		}
	}
}
