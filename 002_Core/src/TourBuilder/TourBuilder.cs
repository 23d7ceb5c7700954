/*
 * Assembles a tour in a fixed order: a root for attachables, a point controller, the built mesh
 * and its material controller, then the regular module, whose material strategy is registered
 * last.
 */
using System.Linq;
using Core.TourModules.RegularModule;
using UniRx.Async;

namespace Core.TourBuilder
{
    public static class TourBuilder
    {
        public static async UniTask<ITourObject> Build(ITourDetailsProvider details,
            ITourAssetsProvider assets, ITourEnvironment env)
        {
            var root = env.CreateGameObject("Attachables");
            var tour = new TourObject(root.transform);

            var tourPointController = new TourPointController(details.Points,
                details.StartPointId);

            tour.PointController = tourPointController;

            var tourMesh = new TourMesh(env.CreateGameObject("TourMesh"), assets);
            // The mesh must finish building before the material controller is made, because Fakes
            // is only filled by Build.
            await tourMesh.Build();

            tour.MaterialController = new MaterialController(tourMesh.GetRoot(), tourMesh.Fakes.ToArray());
            // Reads the current point, so the point controller has to exist first.
            var regularModule = new RegularModule(tour, assets, env,
                tourPointController.CurrentPoint.Value, details.InitialRotation);

            tour.AddModule(regularModule);
            tour.MaterialController.AddStrategy(regularModule.matStrategy);

            tour.tourMesh = tourMesh;
            return tour;
        }
    }
}
