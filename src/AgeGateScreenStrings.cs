using Lorsalio.Localisation;

/// <summary>
/// The age gate screen's texts, named under LanguageStringIdentifier.AgeGateScreen; each is
/// valued as the enum's members are, by the HLCRC32 of its name.
/// </summary>
public static class AgeGateScreenStrings
{
    extension( LanguageStringIdentifier screen )
    {
        public LanguageStringIdentifier AskPlayersAgeScreenTitle { get { return (LanguageStringIdentifier)HLCRC32.GenerateInt( "AskPlayersAgeScreenTitle", HLCRC32.Case.AsIs ); } }
        public LanguageStringIdentifier AskPlayersDateOfBirthScreenTitle { get { return (LanguageStringIdentifier)HLCRC32.GenerateInt( "AskPlayersDateOfBirthScreenTitle", HLCRC32.Case.AsIs ); } }
        public LanguageStringIdentifier AskPlayersAgeScreenDefaultAge { get { return (LanguageStringIdentifier)HLCRC32.GenerateInt( "AskPlayersAgeScreenDefaultAge", HLCRC32.Case.AsIs ); } }
        public LanguageStringIdentifier MonthString { get { return (LanguageStringIdentifier)HLCRC32.GenerateInt( "MonthString", HLCRC32.Case.AsIs ); } }
    }
}
