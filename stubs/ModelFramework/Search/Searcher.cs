// Stand-in for the editor's search engine: runs a graph of filters from an emitter to a result sink.
using System;
using System.Collections.Generic;

namespace Elravo.ModelFramework.Search
{
	/// <summary>
	/// A connection from or to null means the emitter or the sink. A candidate of the emitter is
	/// reported when it passes the filters along any path to the sink; it is reported once, in the
	/// emitter's order.
	/// </summary>
	public class Searcher
	{
		private readonly List<FilterBase> mFilters = new List<FilterBase>();
		private readonly List<KeyValuePair<FilterBase, FilterBase>> mConnections = new List<KeyValuePair<FilterBase, FilterBase>>();
		private List<FilterBase> mEmitterTargets;
		private Dictionary<FilterBase, List<FilterBase>> mFilterTargets;
		private SimpleOdtTraversalEmitter mEmitter;
		private IResultSink mSink;
		private bool mValidated;

		public void AddFilter(FilterBase aFilter)
		{
			if (!mFilters.Contains(aFilter))
				mFilters.Add(aFilter);
			mFilterTargets = null;
		}

		public void AddConnection(FilterBase aFrom, FilterBase aTo)
		{
			mConnections.Add(new KeyValuePair<FilterBase, FilterBase>(aFrom, aTo));
			mFilterTargets = null;
		}

		public void SetEmitter(SimpleOdtTraversalEmitter aEmitter)
		{
			mEmitter = aEmitter;
		}

		public void SetSink(IResultSink aSink)
		{
			mSink = aSink;
		}

		/// <summary>
		/// Builds the lists of targets; every filter of a connection must have been added.
		/// </summary>
		public void Compile()
		{
			mEmitterTargets = new List<FilterBase>();
			mFilterTargets = new Dictionary<FilterBase, List<FilterBase>>();
			mValidated = false;
			foreach (FilterBase filter in mFilters)
				mFilterTargets.Add(filter, new List<FilterBase>());

			foreach (KeyValuePair<FilterBase, FilterBase> connection in mConnections)
			{
				if (connection.Value != null && !mFilterTargets.ContainsKey(connection.Value))
					throw new InvalidOperationException(string.Format("The search filter '{0}' is connected but was not added", connection.Value.Name));
				if (connection.Key == null)
				{
					mEmitterTargets.Add(connection.Value);
					continue;
				}
				List<FilterBase> targets;
				if (!mFilterTargets.TryGetValue(connection.Key, out targets))
					throw new InvalidOperationException(string.Format("The search filter '{0}' is connected but was not added", connection.Key.Name));
				targets.Add(connection.Value);
			}
		}

		/// <summary>
		/// Needs an emitter, a sink, a path from the one to the other, and filters and a sink whose
		/// parameters are valid.
		/// </summary>
		public void Validate()
		{
			if (mFilterTargets == null)
				Compile();
			if (mEmitter == null || mSink == null)
				throw new InvalidOperationException("The search has no emitter or no sink");
			if (!LeadsToSink(mEmitterTargets, new HashSet<FilterBase>()))
				throw new InvalidOperationException("No path of the search leads from the emitter to the sink");

			foreach (FilterBase filter in mFilters)
			{
				if (!filter.ValidateParams())
					throw new InvalidOperationException(string.Format("The search filter '{0}' has invalid parameters", filter.Name));
			}
			if (!mSink.ValidateParams())
				throw new InvalidOperationException("The result sink has invalid parameters");
			mValidated = true;
		}

		/// <summary>
		/// aContext is handed on by the caller; the stand-in's nodes need none.
		/// </summary>
		public void Execute(object aContext)
		{
			if (!mValidated || mFilterTargets == null)
				Validate();

			List<FilterBase> initialized = new List<FilterBase>();
			mSink.Initialize();
			try
			{
				foreach (FilterBase filter in mFilters)
				{
					filter.Initialize();
					initialized.Add(filter);
				}

				foreach (BaseModel candidate in mEmitter.Walk())
				{
					if (Passes(mEmitterTargets, candidate, new HashSet<FilterBase>()) && !mSink.ReportMatch(this, candidate))
						break;
				}
			}
			finally
			{
				foreach (FilterBase filter in initialized)
					filter.Deinitialize();
				mSink.Deinitialize();
			}
		}

		/// <summary>
		/// True when aCandidate reaches the sink through one of aTargets. A filter already tried
		/// for this candidate is not tried again: if it passed, its paths were already followed.
		/// </summary>
		private bool Passes(List<FilterBase> aTargets, BaseModel aCandidate, HashSet<FilterBase> aTried)
		{
			foreach (FilterBase target in aTargets)
			{
				if (target == null)
					return true;
				if (!aTried.Add(target))
					continue;
				if (target.IsMatch(aCandidate) && Passes(mFilterTargets[target], aCandidate, aTried))
					return true;
			}
			return false;
		}

		private bool LeadsToSink(List<FilterBase> aTargets, HashSet<FilterBase> aSeen)
		{
			foreach (FilterBase target in aTargets)
			{
				if (target == null)
					return true;
				if (aSeen.Add(target) && LeadsToSink(mFilterTargets[target], aSeen))
					return true;
			}
			return false;
		}
	}
}
