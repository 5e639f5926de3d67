using System.Collections.Generic;
using System.Linq;
using DRARITEC.Album;
using DRARITEC.DormeNo.Data;
using DRARITEC.Generic.Extensions;
using DRARITEC.Model;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    // Puts the idle characters on the rest points of the location being loaded, before the location's
    // views read their positions.
    public class RestPointController
    {
        [Dependency]
        public GameModel GameModel { get; set; }

        [Dependency]
        public GameSettings GameSettings { get; set; }

        [Dependency]
        public AlbumState AlbumState { get; set; }

        // Idle means enabled and neither active nor the one about to be restored as active. One keeps its
        // point, and is shown, when it already stands on a point of this location; the others get a random
        // free point, at most MaxActiveCharacter of them in all. Those left without a point are hidden, and
        // so is Kuba until the album is filled; no one is given the spot where he stands.
        public void GenerateFreePoints(Locations location)
        {
            var settings = GameSettings.CharacterLocPoints.FirstOrDefault(p => p.Location == location);
            var free = settings == null ? new List<Vector3>() : new List<Vector3>(settings.Positions);
            var state = GameModel.GameState;
            var lead = GameModel.ActiveCharacter;
            free.RemoveAll(p => Vector3.Distance(p, lead.Position) < 1f);

            var idle = state.Characters.Where(c => c != lead && c.IsEnabled && !c.IsActive).ToList();
            var kuba = AlbumState.IsFilled ? null : idle.Find(c => c.CharacterType == CharacterType.Kuba);
            if (kuba != null)
            {
                kuba.IsVisible = false;
                idle.Remove(kuba);
                free.RemoveAll(p => Vector3.Distance(p, kuba.Position) < 1f);
            }
            var placed = idle.Where(c => c.Location == location && free.Contains(c.Position)).ToList();
            foreach (var c in placed)
            {
                free.Remove(c.Position);
                c.IsVisible = true;
            }

            var max = settings == null ? 0 : settings.MaxActiveCharacter;
            foreach (var c in idle.Except(placed))
            {
                if (free.Count == 0 || placed.Count >= max)
                {
                    c.IsVisible = false;
                    continue;
                }
                var point = free.RandomElement();
                free.Remove(point);
                c.Location = location;
                c.Position = point;
                c.IsVisible = true;
                placed.Add(c);
            }
        }
    }
}
