using System;
using System.Collections.ObjectModel;

namespace GallaZa.Chart
{
    /// <summary>
    /// One point of the speed chart: when, and how many KB/s.
    /// </summary>
    public class Model
    {
        public Model(DateTime time, double value)
        {
            Time = time;
            Value = value;
        }

        public DateTime Time { get; private set; }

        public double Value { get; private set; }
    }

    /// <summary>
    /// The upload and download speed points the chart binds to.
    /// </summary>
    public class ViewModel
    {
        public ObservableCollection<Model> UpCollection { get; } = new ObservableCollection<Model>();

        public ObservableCollection<Model> DownCollection { get; } = new ObservableCollection<Model>();

        public void AddUp(Model model)
        {
            UpCollection.Add(model);
        }

        public void AddDown(Model model)
        {
            DownCollection.Add(model);
        }
    }
}
