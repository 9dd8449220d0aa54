/*
 * Holds a game's id and name; its text form is just the name.
 */
namespace GallaZa.Bean
{
    public class GameInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
