// Stand-in for System.Speech.Srgs: a grammar of named rules, each a list of phrases.
namespace System.Speech.Srgs
{
    using System.Collections.Generic;

    public class SrgsGrammar
    {
        private readonly List<Rule> rules = new List<Rule>();

        public List<Rule> Rules { get { return this.rules; } }
    }

    public class Rule
    {
        private readonly string name;
        private readonly List<string> phrases = new List<string>();

        public Rule(string name)
        {
            this.name = name;
        }

        public string Name { get { return this.name; } }

        public List<string> Phrases { get { return this.phrases; } }
    }
}
