namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Wybór elementu w grupie xsd:choice
    /// </summary>
    public class ElementChoice
    {
        public ElementChoice()
        {
        }

        public ElementChoice(string parent, string group, string choice, string schemaParent)
        {
            Parent = parent;
            Group = group;
            Choice = choice;
            SchemaParent = schemaParent;
        }

        /// <summary>
        /// Element (albo typ schematu), w którym dokonano wyboru
        /// </summary>
        public string Parent { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Nazwa (lub wzorzec) wybranego elementu
        /// </summary>
        public string Choice { get; set; }

        /// <summary>
        /// Element zawierający grupę wyboru albo typ schematu, którego wybór dotyczy
        /// </summary>
        public string SchemaParent { get; set; }
    }
}
