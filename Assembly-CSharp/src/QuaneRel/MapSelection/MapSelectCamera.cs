/*
 * Moves a map-selection camera toward the camera anchor of a target map view each frame, and
 * raises OnCurrentMapIndexChanged once it arrives. Map views register through AddMapView. The
 * default view sets both the current and the target view, and the list is sorted by Index when the
 * call with index MAX_VIEWS - 1 arrives. Swipe handling picks the neighbouring view in that list
 * as the next target.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace QuaneRel.MapSelection {
public class MapSelectCamera : MonoBehaviour {
private const int MAX_VIEWS = 3;
/// <summary>
/// Set in Awake, so the last instance to awake is the one stored here.
/// </summary>
public static MapSelectCamera Instance;
private Transform _cachedTr;
private readonly List<MapView> _mapViews = new List<MapView>();
private MapView _nextMapView;
private MapView _currentMapView;
private int _currentMapIndex = 0;
public event Action<int> OnCurrentMapIndexChanged;
public void AddMapView(int index, MapView mapView)
{
Debug.Log("Add map view " + mapView.Scene);
_mapViews.Add(mapView);
if (mapView.Default) {
_nextMapView = mapView;
_currentMapView = mapView;
_currentMapIndex = 0;
}
// List positions match each view's Index only after this sort, so a view added after this call
// stays out of order.
if (index == MAX_VIEWS - 1) {
_mapViews.Sort((MapView emp1, MapView emp2) => emp1.Index.CompareTo(emp2.Index));
}
}
public void InitMapPlace(MapPlace place)
{
}
void Awake()
{
Instance = this;
_cachedTr = transform;
}
void Update () {
// Nothing moves until a default view has been registered.
if (_currentMapView == null || _nextMapView == null) {
return;
}
// Each frame closes a deltaTime*5 share of the gap, e.g. 5% per frame at 100 fps, so the camera
// eases in rather than snapping.
_cachedTr.position = Vector3.Lerp (_cachedTr.position, _nextMapView.CameraPositionPointer.position, Time.deltaTime * 5);
_cachedTr.rotation = Quaternion.Lerp (_cachedTr.rotation, _nextMapView.CameraPositionPointer.rotation, Time.deltaTime * 5);
if (_nextMapView.GetInstanceID () != _currentMapView.GetInstanceID ()) {
var distance = Vector3.SqrMagnitude (_nextMapView.CameraPositionPointer.position - _cachedTr.position);
// This compares the squared distance, so 0.1 means about 0.32 units.
if (distance < 0.1f) {
_currentMapView = _nextMapView;
// This is the position in the list, which equals MapView.Index only after the sort.
_currentMapIndex = _mapViews.IndexOf (_currentMapView);
if (OnCurrentMapIndexChanged != null) {
OnCurrentMapIndexChanged (_currentMapIndex);
}
}
}
}
private void MakeSwype(Swype swype)
{
switch (swype) {
case Swype.Left:
// _currentMapIndex changes only in Update when the camera arrives, so repeated swipes during a
// move retarget from the old view.
if (_currentMapIndex > 0) {
_nextMapView = _mapViews [_currentMapIndex - 1];
}
break;
case Swype.Right:
if (_currentMapIndex < _mapViews.Count - 1) {
_nextMapView = _mapViews [_currentMapIndex + 1];
}
break;
}
}
private Swype calcSwype(Vector2 beginPosition, Vector2 endPosition)
{
// Only horizontal travel counts, and it must strictly exceed SwypeDistance, otherwise None.
if (endPosition.x - beginPosition.x > GlobalVariables.SwypeDistance) {
return Swype.Right;
}
if (beginPosition.x - endPosition.x > GlobalVariables.SwypeDistance) {
return Swype.Left;
}
return Swype.None;
}
private Vector2 _beginPosition;
private enum Swype {
Left = 0,
Right = 1,
None = 2
}
}
}
