/*
 * Lets the user pick a base map from an action sheet, turns the chosen label into a tile code, and
 * applies that code to the page's map. The three Google choices switch the built-in map type, and
 * the two online-only topo and aerial choices add a URL-based tile layer. Any other non-empty code
 * adds a tile layer whose images come from the IImageResizer dependency service. The page's
 * current custom layer is kept in objTile, and the chosen code is saved in application properties
 * under "Map_LastTileCode". Camera-idle events refresh the view model's bounds and pins, and a tap
 * starts location services.
 */
using System;
using Zenvador.NormeTia.Core.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Zenvador.NormeTia.Core.ViewModels;

namespace Zenvador.NormeTia.Core.Views
{ 
    public partial class TrailMaintenanceSurveyPage : ContentPage
    {
        private async void BtnMapType_Clicked()
        {
            try
            {
                // Each label here must match a case string below exactly, or the selection falls
                // through to the default case.
                var action = await DisplayActionSheet("Map Types: Select Map", null, null,
                    new[] { "NZ Topo", "NZ Topo (online only)", "NZ Aerial (online only)", "Google Maps (online only)", "Google Satellite (online only)", "Google Terrain (online only)" });

                string tileType = "";
                switch (action)
                {
                    case "Google Maps (online only)":
                        tileType = "GoogleStreet";
                        break;
                    case "Google Terrain (online only)":
                        tileType = "GoogleTerrain";
                        break;
                    case "Google Satellite (online only)":
                        tileType = "GoogleSatellite";
                        break;
                    case "NZ Topo (online only)":
                        tileType = "NZLinzTopo50OnLine";
                        break;
                    case "NZ Topo":
                        tileType = "NZLinzTopo50";
                        break;
                    case "NZ Aerial (online only)":
                        tileType = "NZLinzAerial";
                        break;
                    // A dismissed sheet or an unmatched choice leaves the map as it is.
                    default:
                        tileType = "";
                        break;
                }

                // This call is not awaited, so this method returns once ChangeMapTypeAsync reaches
                // its first await, before the property save finishes.
                ChangeMapTypeAsync(tileType);
            }
            catch (Exception)
            {
                throw;
            }
        }

        async void ChangeMapTypeAsync(string SelectedMapType)
        {
            if (SelectedMapType != "")
            {
                // Every overlay is removed first, so the Google types show the built-in map with
                // no tile layer on top. A tile layer would cover whatever MapType was last set.
                map.GoogleMapReference.TileLayers.Clear();
                if (objTile != null)
                {
                    map.GoogleMapReference.TileLayers.Remove(objTile);
                    objTile = null;
                }
                switch (SelectedMapType)
                {
                    case "GoogleStreet":
                        map.GoogleMapReference.MapType = MapType.Street;
                        break;
                    case "GoogleTerrain":
                        map.GoogleMapReference.MapType = MapType.Terrain;
                        break;
                    case "GoogleSatellite":
                        map.GoogleMapReference.MapType = MapType.Satellite;
                        break;
                    case "NZLinzTopo50OnLine":

                        map.GoogleMapReference.TileLayers.Clear();
                        // The format places zoom before x and y, so the tile x=3, y=5, zoom 7 is
                        // requested as ".../7/3/5.png". The 256 is the tile size in pixels.
                        objTile = TileLayer.FromTileUri(
                            (x, y, z) => new Uri(string.Format(
                                "https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/" +
                                "layer=767,style=auto/{0}/{1}/{2}.png", z, x, y)), 256);

                        // The tag marks which custom layer is active. The default case uses this
                        // same value.
                        objTile.Tag = "ORMTILE2";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;
                    case "NZLinzAerial":
                        if (objTile != null)
                        {
                            map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }

                        map.GoogleMapReference.TileLayers.Clear();
                        // This works like the topo layer above, but with a different tile set
                        // path. The tile order is again zoom, x, y.
                        objTile = TileLayer.FromTileUri((x, y, z) => new Uri(string.Format(
                              "https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/set=2/EPSG:3857/{0}/{1}/{2}.png"
                              , z, x, y)), 256);

                        objTile.Tag = "ORMTILE3";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;
               
                    default:
                        map.GoogleMapReference.TileLayers.Clear();
                        if (objTile != null)
                        {
                            map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }
                        // Codes with no case of their own, such as "NZLinzTopo50" from the plain
                        // "NZ Topo" choice, end up here. Each tile's bytes are fetched through
                        // GetImage rather than from a URL.
                        objTile = TileLayer.FromAsyncImage((x, y, zoom) => GetImage(SelectedMapType, x, y, zoom), 256);
                        objTile.Tag = "ORMTILE2";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;

                }
                // The code is only written and saved when it is new or differs from the stored
                // one. For example, choosing "GoogleStreet" again when it is already stored skips
                // the save.
                if (Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    if (Application.Current.Properties["Map_LastTileCode"].ToString() != SelectedMapType)
                    {
                        Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                        await Application.Current.SavePropertiesAsync();
                    }
                }
                else
                {
                    Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                    await Application.Current.SavePropertiesAsync();
                }
            }
        }

        private async static System.Threading.Tasks.Task<byte[]> GetImage(string tileType, int x, int y, int z)
        {
            // This resolves the platform's registered IImageResizer and passes the tile code and
            // coordinates straight through. The bytes it returns become the tile image.
            return await DependencyService.Get<IImageResizer>().GetMapTile(tileType, x, y, z);
        }

        async void Map_CameraChangedAsync(object sender, CameraIdledEventArgs e)
        {
            // Region is still null on the first idle, so pins are shown for the bounds already
            // held by the view model.
            if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region == null && viewModel.CurrentBounds != null)
            {
                //initial view..
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);

            }
            else if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region != null)
            {
                // Bounds are rebuilt from the visible region's near-left and far-right corners,
                // replacing the stored bounds on every idle after the first.
                viewModel.CurrentBounds = new Bounds(map.GoogleMapReference.Region.NearLeft, map.GoogleMapReference.Region.FarRight);
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);
            }

            // The stored camera position is only updated on the first event or a zoom change. A
            // pan at the same zoom leaves it unchanged and skips the zoom-based pin refresh.
            if (viewModel.CameraPosition == null || e.Position.Zoom != viewModel.CameraPosition.Zoom)
            {
                viewModel.CameraPosition = e.Position;
                await viewModel.ShowPinsZoomAsync();
            }
        }

        void OnTapGestureRecognizerTapped(System.Object sender, System.EventArgs e)
        {
            // This is not awaited, so the tap handler returns before location services are
            // enabled.
            EnableLocationServicesAsync();
        }
    }
}
