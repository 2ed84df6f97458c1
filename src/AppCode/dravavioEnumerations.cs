namespace dravavio
{
    public class dravavioEnumerations
    {
        /// <summary>
        /// The values of the YesNo lookup, as Incumbent and InTaaccct store them.
        /// </summary>
        public enum YesNo
        {
            yes = 1,
            no = 2
        }
    }
}
