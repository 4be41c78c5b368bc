/*
 * Turns a parsed criteria tree into a filter graph on a Searcher, where a null source stands for
 * the emitter and a null target for the sink. Every path starts at the emitter, passes an
 * ApiSupportedModelFilter first, and ends at the sink. BuildGraph stores the searcher in a field
 * and adds that first filter. It then either links that filter straight to the sink, chains a
 * single filter after it, or hands an AND/OR tree to the recursive list builders. AND lists place
 * their terms in series, each term fed by the nodes the previous term produced; OR lists place
 * terms side by side, all fed by the same nodes, and return the union of their outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elravo.ModelFramework.Search;
using Elravo.Api.Filters;
using Elravo.Api.Criteria;
using Elravo.Utils.Manifests;
using Elravo.Utils;

namespace Elravo.Api
{
    class FilterGraphBuilder
    {
        /// <summary>
        /// Set by BuildGraph and used by every helper below, so the helpers only work after
        /// BuildGraph has assigned it.
        /// </summary>
        private Searcher mSearcher;

        private void FinalizeSearcher()
        {
            // Compile runs before Validate, and every return path of BuildGraph ends with this
            // pair.
            mSearcher.Compile();
            mSearcher.Validate();
        }

        public void BuildGraph(Searcher aSearcher, CriteriaNode aExpression)
        {
            mSearcher = aSearcher;
            ApiSupportedModelFilter lApiSupportedModel;
            
            lApiSupportedModel = new ApiSupportedModelFilter() { Name = "ApiSupportedModels" };

            aSearcher.AddFilter(lApiSupportedModel);
            // A null source links the model filter to the emitter, which makes it the first node
            // on every path.
            aSearcher.AddConnection(null, lApiSupportedModel);

            if (aExpression == null)
            {
                // Without criteria the graph is just emitter, model filter, sink.
                aSearcher.AddConnection(lApiSupportedModel, null);
                FinalizeSearcher();

                return;
            }

            FilterBase lModelFilter;
            // A lone filter gets a simple three-node chain, so the list builders are not needed.
            if (aExpression.Type == CriteriaType.Filter)
            {
                lModelFilter = ((FilterCriteria)aExpression).SearchFilter;

                aSearcher.AddFilter(lModelFilter);
                aSearcher.AddConnection(lApiSupportedModel, lModelFilter);
                aSearcher.AddConnection(lModelFilter, null);
                FinalizeSearcher();

                return;
            }

            // The model filter is the single predecessor for the first terms of the tree.
            List<FilterBase> lApiSupportedList = new List<FilterBase>() { lApiSupportedModel };
            List<FilterBase> lLastAddedNodes;

            // Example: AND(A, OR(B, C), D) links A after the model filter, B and C each after A,
            // and D after both B and C. It returns [D], which is then linked to the sink.
            lLastAddedNodes = AddNodes(aExpression, lApiSupportedList);

            // Finally connect last nodes to sink
            AddMultiConnection(lLastAddedNodes, null);

            FinalizeSearcher();
        }

        /// <summary>
        /// Any node that is not an AND list is cast to an OR list. A plain filter never arrives
        /// here, because BuildGraph handles that case first.
        /// </summary>
        private List<FilterBase> AddNodes(CriteriaNode aNode, List<FilterBase> aPreceedingNodes)
        {
            if (aNode.Type == CriteriaType.AndNodeList)
            {
                return AddAndList(aNode as AndCriteriaList, aPreceedingNodes);
            }
            else
            {
                return AddOrList(aNode as OrCriteriaList, aPreceedingNodes);
            }
        }

        private List<FilterBase> AddAndList(AndCriteriaList aList, List<FilterBase> aPreceedingNodes)
        {
            ILogger lLogger = ApplicationManifest.GetLogger();
            lLogger.Debug("Starting to add an 'AND' list with {0} entries, number of preceeding nodes: {1}", aList.Terms.Count, aPreceedingNodes.Count);

            // Starts from the incoming nodes, so an empty AND list returns them unchanged.
            List<FilterBase> lCurrentNodes = aPreceedingNodes;
            List<FilterBase> lPreceedingNodes;

            FilterBase lFilter;

            foreach (var lTerm in aList.Terms)
            {
                // The new list must be created before the switch because the Filter case appends
                // to it. The list cases replace it with the list that AddAndList or AddOrList returns.
                lPreceedingNodes = lCurrentNodes;
                lCurrentNodes = new List<FilterBase>();

                switch (lTerm.Type)
                {
                    case CriteriaType.AndNodeList:
                        // A nested list is wired after the current predecessors, and its output
                        // nodes become the predecessors of the next term.
                        lCurrentNodes = AddAndList(lTerm as AndCriteriaList, lPreceedingNodes);
                        break;
                    case CriteriaType.OrNodeList:
                        lCurrentNodes = AddOrList(lTerm as OrCriteriaList, lPreceedingNodes);
                        break;
                    case CriteriaType.Filter:
                        lFilter = ((FilterCriteria)lTerm).SearchFilter;
                        mSearcher.AddFilter(lFilter);
                        // The filter becomes the only output of this term and is fed from every
                        // node the previous term produced.
                        lCurrentNodes.Add(lFilter);
                        lLogger.Debug("Add filter with Tag {0}", lFilter.Name);
                        AddMultiConnection(lPreceedingNodes, lFilter);
                        break;
                }
            }

            lLogger.Debug("End of adding an 'AND' list, number of new nodes nodes: {0}", lCurrentNodes.Count);
            return lCurrentNodes;
        }

        private List<FilterBase> AddOrList(OrCriteriaList aList, List<FilterBase> aPreceedingNodes)
        {
            ILogger lLogger = ApplicationManifest.GetLogger();
            lLogger.Debug("Starting to add a 'OR' list with {0} entries, number of preceeding nodes: {1}", aList.Terms.Count, aPreceedingNodes.Count);

            // Outputs of all terms are collected here. An empty OR list returns an empty list, so
            // nothing is linked after it.
            List<FilterBase> lCurrentNodes = new List<FilterBase>();
            FilterBase lFilter;

            foreach (var lTerm in aList.Terms)
            {
                switch (lTerm.Type)
                {
                    case CriteriaType.AndNodeList:
                        // Each branch receives the same aPreceedingNodes, which places the
                        // branches side by side.
                        lCurrentNodes.AddRange(AddAndList(lTerm as AndCriteriaList, aPreceedingNodes));
                        break;
                    case CriteriaType.OrNodeList:
                        lCurrentNodes.AddRange(AddOrList(lTerm as OrCriteriaList, aPreceedingNodes));
                        break;
                    case CriteriaType.Filter:
                        lFilter = ((FilterCriteria)lTerm).SearchFilter;
                        mSearcher.AddFilter(lFilter);
                        lCurrentNodes.Add(lFilter);
                        lLogger.Debug("Add filter with Tag {0}", lFilter.Name);
                        AddMultiConnection(aPreceedingNodes, lFilter);
                        break;
                }
            }

            lLogger.Debug("End of adding a 'OR' list, number of new nodes nodes: {0}", lCurrentNodes.Count);
            return lCurrentNodes;
        }

        private void AddMultiConnection(List<FilterBase> aPreceedingNodes, FilterBase aFilter)
        {
            ILogger lLogger = ApplicationManifest.GetLogger();
            // A null list links the emitter directly to aFilter.
            if (aPreceedingNodes == null)
            {
                mSearcher.AddConnection(null, aFilter);
                return;
            }

            foreach (var lPrevNode in aPreceedingNodes)
            {
                lLogger.Debug("Connecting node '{0}' with '{1}'", (lPrevNode != null ? lPrevNode.Name : "<Emitter>"), (aFilter != null ? aFilter.Name : "<Sink>"));
                // One connection is made per predecessor. A null aFilter links each predecessor to
                // the sink, as BuildGraph's final call does.
                mSearcher.AddConnection(lPrevNode, aFilter);
            }
        }

    }
}
