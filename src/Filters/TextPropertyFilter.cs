/*
 * Matches models against a text condition, either on one field or, when Field is null, on every
 * text the model exposes. Initialize builds the state that matching reads from the public
 * properties: the compiled regex, the comparison mode, the word list and the terminal result. It
 * must run before IsMatch. IsMatch turns the candidate into one or more strings and passes each to
 * TestString, which applies Relation. In the field-less case GetAllModelStrings yields its strings
 * lazily, so the scan can stop at the first string that decides the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Story;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Localization;
using Elravo.ModelFramework.Search;
using Elravo.ModelFramework.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
  public class TextPropertyFilter : PropertyFilter
  {
    /// <summary>
    /// Built by Initialize and by ValidateParams, and only for the two regex relations; it is null
    /// otherwise.
    /// </summary>
    private Regex mRegEx;
    /// <summary>
    /// Culture-based mode used by the Contains and word relations; these ignore the culture passed
    /// to TestString.
    /// </summary>
    private StringComparison mComparison;
    /// <summary>
    /// Language id passed to ElravoMultiLanguageText.GetString; Initialize sets it to the
    /// unlocalized language id.
    /// </summary>
    private int mLangId;
    private string[] mWords;
    private bool mTerminalResult;

    #region properties

    /// <summary>
    /// Setting this to true causes the comparison to be case sensitive
    /// </summary>
    public bool IsCaseSensitive
    {
      get; set;
    }

    /// <summary>
    /// The text that is to be compared against the field value
    /// </summary>
    public string CompareText
    {
      get; set;
    }

    /// <summary>
    /// The language that is to be used, if null, the culture from the app's text repository is used
    /// </summary>
    public CultureInfo DefaultCulture
    {
      get; set;
    }
    #endregion

    public override EvaluationCostClass CostClass
    {
      get
      {
        // It's a buzzword search
        if (Field == null) return EvaluationCostClass.Indirect;
        // indirect search or like search
        return EvaluationCostClass.Like;
      }
    }

    public TextPropertyFilter()
    {
      mCostClass = EvaluationCostClass.Like;
    }

    protected bool TestString(string aValue, CultureInfo aCulture)
    {
      // A null culture, which IsMatch always passes, falls back to DefaultCulture; Initialize
      // fills DefaultCulture from the text repository when it is unset.
      aCulture = aCulture ?? DefaultCulture;
      switch (Relation)
      {
        case CommonFilterRelation.IsSet:
          // Empty and null count alike here. The ordering relations below use string.Compare
          // instead, which sorts null before any string, so a null value is Less than any non-null
          // CompareText.
          return !string.IsNullOrEmpty(aValue);

        case CommonFilterRelation.IsNotSet:
          return string.IsNullOrEmpty(aValue);

        case CommonFilterRelation.Equal:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) == 0;

        case CommonFilterRelation.NotEqual:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) != 0;

        case CommonFilterRelation.Greater:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) > 0;

        case CommonFilterRelation.LessOrEqual:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) <= 0;

        case CommonFilterRelation.Less:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) < 0;

        case CommonFilterRelation.GreaterOrEqual:
          return string.Compare(aValue, CompareText, !IsCaseSensitive, aCulture) >= 0;

        case CommonFilterRelation.Contains:
          return aValue != null && aValue.IndexOf(CompareText, mComparison) >= 0;

        case CommonFilterRelation.DoesNotContain:
          return aValue == null || aValue.IndexOf(CompareText, mComparison) < 0;

        case CommonFilterRelation.BeginsWith:
          return aValue != null && aValue.StartsWith(CompareText, !IsCaseSensitive, aCulture);

        case CommonFilterRelation.DoesNotBeginWith:
          return aValue == null || !aValue.StartsWith(CompareText, !IsCaseSensitive, aCulture);

        case CommonFilterRelation.EndsWith:
          return aValue != null && aValue.EndsWith(CompareText, !IsCaseSensitive, aCulture);

        case CommonFilterRelation.DoesNotEndWith:
          return aValue == null || !aValue.EndsWith(CompareText, !IsCaseSensitive, aCulture);

        case CommonFilterRelation.MatchRegex:
          return aValue != null && mRegEx != null && mRegEx.IsMatch(aValue);

        case CommonFilterRelation.DoesNotMatchRegex:
          return aValue == null || mRegEx == null || !mRegEx.IsMatch(aValue);

        // Each word comes from splitting on spaces; empty words are dropped.
        case CommonFilterRelation.ContainsAll:
          // With CompareText 'red blue' and the value 'Blue sky', compared without case,
          // ContainsAll fails on 'red' while ContainsAny succeeds on 'blue'. An empty word list
          // makes ContainsAll true and ContainsAny false for any non-null value.
          if (aValue == null) return false;
          foreach (var theWord in mWords)
          {
            if (aValue.IndexOf(theWord, mComparison) < 0) return false;
          }
          return true;

        case CommonFilterRelation.ContainsAny:
          if (aValue == null) return false;
          foreach (var theWord in mWords)
          {
            if (aValue.IndexOf(theWord, mComparison) >= 0) return true;
          }
          return false;

        case CommonFilterRelation.ContainsNonOf:
          // A null value contains none of the words, so it passes.
          if (aValue == null) return true;
          foreach (var theWord in mWords)
          {
            if (aValue.IndexOf(theWord, mComparison) >= 0) return false;
          }
          return true;

        default:
          // Reached for any relation not handled above, and when Relation was never set.
          throw new Exception("Unknown or unset filter relation");
      }
    }

    public override void Initialize()
    {
      // The base class initializes first. The steps below read Relation, CompareText and
      // IsCaseSensitive as they are now, so changing them later needs another Initialize.
      base.Initialize();

      // Prepare evaluation
      if (Relation == CommonFilterRelation.DoesNotMatchRegex || Relation == CommonFilterRelation.MatchRegex)
      {
        // Singleline lets '.' match newlines, so a pattern can span a multi-line text.
        RegexOptions theOptions = RegexOptions.Singleline;
        if (!IsCaseSensitive)
        {
          theOptions |= RegexOptions.IgnoreCase;
        }
        mRegEx = new Regex(CompareText, theOptions);
      }
      else
      {
        // Clears a regex left by ValidateParams or by an earlier Initialize with a regex relation.
        mRegEx = null;
      }

      if (DefaultCulture == null)
      {
        DefaultCulture = ApplicationManifest.Instance.TextRepository.CurrentCulture;
      }
      
      mComparison = IsCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
      if (Relation == CommonFilterRelation.ContainsAny ||
          Relation == CommonFilterRelation.ContainsAll ||
          Relation == CommonFilterRelation.ContainsNonOf)
      {
        // mWords is filled only for these three relations, and TestString reads it only for them.
        mWords = CompareText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      }
      mLangId = CommonConsts.sUnlocalizedStringLanguageId;
      // In a Field-less search, IsMatch returns this value when every string agrees with it. For negated
      // relations, "no text hit" means the object passes: for example, DoesNotContain "x" over the
      // texts "ab" and "cd" returns true.
      mTerminalResult = Relation == CommonFilterRelation.DoesNotContain ||
                        Relation == CommonFilterRelation.ContainsNonOf ||
                        Relation == CommonFilterRelation.DoesNotMatchRegex ||
                        Relation == CommonFilterRelation.DoesNotBeginWith ||
                        Relation == CommonFilterRelation.DoesNotEndWith ||
                        Relation == CommonFilterRelation.NotEqual;
    }

    public override bool ValidateParams()
    {
      if (!base.ValidateParams())
      {
        return false;
      }
      // Compiling the pattern here makes an invalid pattern fail validation rather than throw in
      // Initialize; Initialize builds the regex again.
      if (Relation == CommonFilterRelation.MatchRegex || Relation == CommonFilterRelation.DoesNotMatchRegex)
      {
        // Pre-compile regex to report validation errors
        RegexOptions theOptions = RegexOptions.Singleline;
        if (!IsCaseSensitive)
        {
          theOptions |= RegexOptions.IgnoreCase;
        }
        try
        {
          mRegEx = new Regex(CompareText, theOptions);
        }
        catch
        {
          return false;
        }
      }
      return true;
    }

    private List<Pin> GetPins(CustodianObservableList<Pin> aPinList)
    {
      List<Pin> theResult = new List<Pin>(aPinList.Count);
      // Copies the list from last to first, so the result is in reverse order. An index whose read
      // throws is skipped, which makes the copy shorter than Count.
      for (int i = aPinList.Count - 1; i >= 0 ; --i)
      {
        try
        {
          theResult.Add(aPinList[i]);
        }
        catch{}
      }
      return theResult;
    }

    private IEnumerable<string> GetPinValues(ConnectableModel aModel)
    {
      // Display names of the input pins come before those of the output pins.
      if (aModel.InputPins != null && aModel.InputPins.Count > 0)
      {
        List<Pin> thePins = GetPins(aModel.InputPins);
        foreach (Pin thePin in thePins)
        {
          yield return ModelHelper.GetLocalizedDisplayname(thePin);
        }
      }
      if (aModel.OutputPins != null && aModel.OutputPins.Count > 0)
      {
        List<Pin> thePins = GetPins(aModel.OutputPins);
        foreach (Pin thePin in thePins)
        {
          yield return ModelHelper.GetLocalizedDisplayname(thePin);
        }
      }
    }

    private IEnumerable<string> GetFeatureValues(ICustomizableModel aModel)
    {
      TraitManager theTraitManager = TraitManager.Instance;
      // Walks features and their traits from last to first and yields each trait value as a string
      // from TraitManager.
      for (int i = aModel.FeatureStorage.Features.Count - 1; i >= 0; --i)
      {
        FeatureOverride theFeatureOverride = aModel.FeatureStorage.Features[i];
        for (int j = theFeatureOverride.Traits.Count - 1; j >= 0; --j)
        {
          yield return theTraitManager.GetUserTraitValueAsString(theFeatureOverride.Traits[j]);
        }
      }
    }

    /// <summary>
    /// Yields, in this order, the display name, the diagram text, the technical name, the dialog
    /// stage directions and preview text, then pin names and trait values. Any of these may be
    /// null, which TestString handles per relation.
    /// </summary>
    private IEnumerable<string> GetAllModelStrings(BaseModel aCandidate)
    {
      // final fallback is any value of the model ...
      yield return ModelHelper.GetLocalizedDisplayname(aCandidate);
      var theDiagramElement = aCandidate as DiagramItem;
      if (theDiagramElement != null)
      {
        yield return theDiagramElement.Text;
      }
      if (aCandidate.HasTechnicalName())
      {
        yield return aCandidate.GetTechnicalName();
      }
      var theDlgFragment = aCandidate as DialogFragment;
      if (theDlgFragment != null)
      {
        yield return theDlgFragment.StageDirections;
        yield return theDlgFragment.PreviewText;
      }
      var theConnectable = aCandidate as ConnectableModel;
      if (theConnectable != null)
      {
        foreach (var thePinValue in GetPinValues(theConnectable))
        {
          yield return thePinValue;
        }
      }
      var theCustomizable = aCandidate as ICustomizableModel;
      if (theCustomizable != null)
      {
        foreach (var theFeatureValue in GetFeatureValues(theCustomizable))
        {
          yield return theFeatureValue;
        }
      }
    }

    public override bool IsMatch(BaseModel aCandidate)
    {
      if (Field == null)
      {
        try
        {
          // The first string whose test differs from mTerminalResult decides. For Contains 'ab'
          // over 'xyz' and then 'cab', the terminal result is false: 'xyz' agrees with it, while
          // 'cab' gives true and ends the scan with true.
          foreach (var theString in GetAllModelStrings(aCandidate))
          {
            if (TestString(theString, null) != mTerminalResult) return !mTerminalResult;
          }
        }
        catch{}
        // An exception while gathering or testing strings ends the scan with the terminal result,
        // the same as when no string decides.
        return mTerminalResult;
      }

      // field based search
      object theValue = ModelTypeRegistry.GetModelValue(aCandidate, Field);
      // A missing field value is tested as null: IsNotSet passes, while Contains, BeginsWith,
      // EndsWith, the regex match and ContainsAll and ContainsAny fail.
      if (theValue == null) return TestString(null, null);
      
      // LocalizedStrings need a special treatment ...
      ElravoMultiLanguageText theText = theValue as ElravoMultiLanguageText;
      // Multi-language texts are read in the language of mLangId, and any other value is compared
      // through its ToString.
      return TestString(theText != null ? theText.GetString(mLangId) : theValue.ToString(), null);
    }
  }
}
