/*
 * Plots live scan profiles as one cross-marker scatter series for each alignable item of the
 * enabled heads. CreateSeries must run first: it builds the series and two lookups, one by item
 * for recolouring and one by head id, camera and laser for routing profiles. ShowProfiles then
 * replaces every series' points with the latest batch and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JoeScan.Pinchot;
using RalveNia.Models;
using OxyPlot;
using OxyPlot.Series;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;

namespace RalveNia.Workspaces.Preview
{
    public class PreviewPlot : BasePlotModel
    {
        private readonly Dictionary<AlignableItem, ScatterSeries> itemToSeries = new Dictionary<AlignableItem, ScatterSeries>();
        /// <summary>
        /// Tuple keys compare by their components, so a freshly built key for a profile matches the
        /// key stored for its item.
        /// </summary>
        private readonly Dictionary<Tuple<uint, Camera, Laser>, ScatterSeries> profileToSeries = new Dictionary<Tuple<uint, Camera, Laser>, ScatterSeries>();

        public PreviewPlot()
        {
            // Recolours the existing series in place whenever an item colour changes. Nothing is
            // redrawn here, so the new colour shows on the next invalidation.
            ColorService.ItemColorChanged += (_, _) =>
            {
                foreach (var item in itemToSeries.Keys)
                {
                    itemToSeries[item].MarkerFill = itemToSeries[item].MarkerStroke = ColorService.GetItemOxyColor(item);
                }
            };
        }

        public void CreateSeries(IEnumerable<ScanHeadDto> enabledHeads)
        {
            itemToSeries.Clear();
            profileToSeries.Clear();
            Series.Clear();
            foreach (var head in enabledHeads)
            {
                foreach (var item in head.AlignableItems)
                {
                    var series = new ScatterSeries
                    {
                        MarkerFill = ColorService.GetItemOxyColor(item),
                        MarkerStroke = ColorService.GetItemOxyColor(item),
                        MarkerSize = 1,
                        MarkerType = MarkerType.Cross
                    };
                    itemToSeries.Add(item, series);
                    // Add throws on a duplicate key, so no two items may share a head, camera and
                    // laser.
                    profileToSeries.Add(new Tuple<uint, Camera, Laser>(head.Id, item.Camera, item.Laser), series);
                    series.Title = item.Title ?? "";
                    Series.Add(series);
                }
            }
        }

        public void ShowProfiles(List<IProfile> profiles)
        {
            foreach (var series in itemToSeries.Values)
            {
                series.Points.Clear();
            }

            foreach (var profile in profiles)
            {
                var key = new Tuple<uint, Camera, Laser>(profile.ScanHeadID, profile.Camera, profile.Laser);
                // Profiles whose head, camera and laser have no series are dropped without notice.
                if (profileToSeries.ContainsKey(key))
                {
                    profileToSeries[key].Points.AddRange(profile.GetValidXYPoints().Select(q => new ScatterPoint(q.X, q.Y)));
                }
            }

            InvalidatePlot(true);
        }
    }
}
