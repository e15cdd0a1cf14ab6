using System.Collections.Generic;
using System.Windows.Input;

namespace RalveNia.Input
{
    /// <summary>
    /// A gesture of one or more key sequences, written like "Ctrl+K,Ctrl+C".
    /// </summary>
    public class MultiKeyGesture
    {
        public List<KeySequence> KeySequences { get; } = new();
    }

    public class KeySequence
    {
        public ModifierKeys Modifiers { get; set; }

        public List<Key> Keys { get; } = new();
    }
}
