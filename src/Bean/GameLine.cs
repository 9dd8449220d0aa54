/*
 * A game line that tells data bindings when Status changes through PropertyChanged, and whose
 * IsConnected setter raises onConnected or onDisConnected with the line itself.
 */
using System;
using System.ComponentModel;

namespace GallaZa.Bean
{
    /// <summary>
    /// A line of a game, as get_line_list returns it.
    /// </summary>
    public class GameLine : INotifyPropertyChanged
    {
        private string status;
        private bool isConnected;

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<GameLine> onConnected;

        public event Action<GameLine> onDisConnected;

        public string Id { get; set; }

        public string Name { get; set; }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                // Raised on every set, even when the value is unchanged; the name passed must
                // match the property for bindings to refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }

        /// <summary>
        /// Setting it raises onConnected or onDisConnected with this line.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                // The field is stored before the event fires, so handlers reading IsConnected see
                // the new value; setting the same value again raises the same event again.
                isConnected = value;
                if (value)
                {
                    onConnected?.Invoke(this);
                }
                else
                {
                    onDisConnected?.Invoke(this);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
