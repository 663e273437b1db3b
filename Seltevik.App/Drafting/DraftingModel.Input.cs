/*
 * Turns mouse presses, drags and releases on the drafting viewport into drawing, selection,
 * bend-order and alignment actions, and sets the viewport up for the 2D and flat presentations.
 * OnMouseDown, OnMouseMove and OnMouseUp convert the event position and pass it to
 * HandleMouseDown, HandleMouseMove and HandleMouseUp. These share the press flags (IsPressed,
 * IsPointerMoved, isMouseDownOnEntiy), selectedEntityId and the active _draftingShape. Pressing an
 * entity in 2D select mode starts a 500 ms timer: if it fires first, MouseDownTimer_Tick shows the
 * entity menu, otherwise the release opens ShowInlineEdit. Ids starting with '(' denote the angle
 * between two steps, other ids a straight step, and both resolve to a SequenceStep of the view
 * model's profile.
 */
#define DEBUG
using Seltevik.App.Core;
using Seltevik.App.Helpers;
using Seltevik.App.ViewModels;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Serialization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Point = System.Drawing.Point;
using WPoint = System.Windows.Point;

namespace Seltevik.App.Drafting
{
	public partial class DraftingModel : Design
	{
		/// <summary>
		/// Completes a press begun in HandleMouseDown and does nothing further unless IsPressed is
		/// set, so a release with no matching press is ignored.
		/// </summary>
		protected void HandleMouseUp(Point mousePos)
		{
			// ActionMode is reset before the IsPressed check, so any built-in viewport action ends
			// on every release, matched or not.
			ActionMode = actionType.None;

			if (!IsPressed)
				return;

			// Stopping the timer here means a release within 500 ms cancels the long-press menu,
			// and nulling it tells MouseDownTimer_Tick and later presses that no timer is pending.
			if (mouseDownTimer != null)
			{
				mouseDownTimer.Stop();
				mouseDownTimer = null;
			}

			// A release outside the viewport only hides an open menu and leaves the press flags as
			// they are.
			if (!Viewports[0].Contains(mousePos) || ViewModel == null)
			{
				if (ViewModel != null && ViewModel.MenuVisible == Visibility.Visible)
					ViewModel.MenuVisible = Visibility.Hidden;
			}
			else
			{
				// FindClosestEntity returns "" when nothing is near enough, and that empty string
				// is the "no entity" value tested below.
				var id = FindClosestEntity(mousePos);
				// With the menu open, clicking empty space closes it, clicking a different entity
				// closes it and opens the inline editor for the new one, and clicking the same
				// entity leaves it open.
				if (ViewModel.MenuVisible == Visibility.Visible)
				{
					if (id == "")
						ViewModel.MenuVisible = Visibility.Hidden;
					else if (id != selectedEntityId)
					{

						ViewModel.MenuVisible = Visibility.Hidden;
						ShowInlineEdit(id);
					}

					if (ViewModel.EditMenuSelected || ViewModel.ConicityMenuSelected)
					{

					}
					else if (ViewModel.SettingsMenuSelected)
					{

					}
				}
				else if (IsDrawing && !isMouseDownOnEntiy)
				{
					// While drawing, the release completes the current stroke, and for a
					// DraftingShape its end point and reverse-insert flag are copied back so the
					// next stroke continues from them.
					if (_draftingShape != null)
					{
						_draftingShape.HandleMouseUp(mousePos);
						if (_draftingShape is DraftingShape)
						{
							var tmp = _draftingShape as DraftingShape;
							LastProfilePoint = tmp.LastProfilePoint;
							_reversInsert = tmp.WasReverseInsert;
						}
					}
					else
					{
						// Drawing mode with no active shape means the press never created one, so
						// the drafting function is reset.
						ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Nothing;
					}
				}
				else if (_draftingShape != null && !_draftingShape.IsFinished)
				{

					// An unfinished shape outside drawing mode, such as the one fed by the Measure
					// branch of HandleMouseDown, also receives the release.
					_draftingShape.HandleMouseUp(mousePos);
				}
				else if (isMouseDownOnEntiy && !ViewModel.IsView3D)
				{
					// A short click on an entity in 2D reaches here because the timer was
					// cancelled above, and it opens the inline editor instead of the menu.
					if (id != null && id != "")
						ShowInlineEdit(id);
				}
				else if (ViewModel.IsView3D)
				{
					// In 3D only hits on the "Mesh" layer react, and the Brep is taken from the
					// hit entity or, failing that, from the item under the cursor.
					var entityIx = GetEntityUnderMouseCursor(mousePos);
					var si = GetItemUnderMouseCursor(mousePos);

					if (entityIx != -1)
						if (Entities[entityIx].LayerName == "Mesh")
						{
							var mesh = Entities[entityIx] as Brep ?? si.Item as Brep;
							var etty = Entities[entityIx] as BlockReference; //(Block if editing a block)

							if (mesh != null)
							{
								// Mesh entities carrying data are sorted by their BendInfo.Order,
								// so Handle3D_ProfileBending receives the Breps in bend order.
								var meshes = Entities.Where(e => e.LayerName == "Mesh" && e.EntityData != null).ToList();
								var brep3Ds = meshes.OrderBy(e => (e.EntityData as BendInfo).Order)
										 .Select(e => e as Brep).ToList();

                                Handle3D_ProfileBending(mesh, brep3Ds);

                                // Painting the back buffer and swapping shows the bent result at
                                // once instead of waiting for the next paint.
                                PaintBackBuffer();
								SwapBuffers();

								// Marks the viewport as dirty. It will be redrawn at the next Paint event.
								Invalidate();
							}
						}
				}

				else
				{
					ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Nothing;
				}

				// A width change is a one-shot action: every release inside the viewport clears it
				// and its prompt, whether or not ShowInlineEdit applied it.
				if (ViewModel.DoChangeProfileWidth)
				{
					ViewModel.DoChangeProfileWidth = false;
					ViewModel.DrawingMessage = "";
				}

				// All press flags are cleared so the next HandleMouseDown starts from the
				// unpressed state.
				isMouseDownOnEntiy = false;

				IsPressed = false;
				IsPointerMoved = false;
				IsCrossingLines = false;
				IsCoincide = false;

				// The profile geometry is rebuilt only while the menu is hidden, with vertices
				// first, then path, then metrics.
				if (ViewModel.MenuVisible != Visibility.Visible)
				{
					RegenerateProfileVertices();
					RegenerateProfilePath();
					RegenerateMetrics();
				}
                Invalidate();
			}
		}

		/// <summary>
		/// Regenerates every entity and repaints immediately, for use after entity geometry has
		/// been changed outside the mouse handlers.
		/// </summary>
		public void UpdateModel()
		{
			Entities.Regen();
			PaintBackBuffer();
			SwapBuffers();

			Invalidate();
		}

		/// <summary>
		/// Opens the hem dialog only for an angle id (leading '(') whose step angle exceeds 150
		/// degrees in magnitude. Any other id, including "", only clears the selection. For
		/// example, an angle of -170 opens the dialog and 120 does not.
		/// </summary>
		protected void ShowEntitySettings(string id)
		{
			if (id != "" && id[0] == '(')
			{
				var step = ViewModel.Profile.GetStepByAngleId(id);
				if (step != null && Math.Abs(step.Angle) > 150)
				{
					var ids = Profile.ExtractEdgeId(id);
					var s1 = ViewModel.Profile.GetStepById(ids[0]);
					var s2 = ViewModel.Profile.GetStepById(ids[1]);
					var length = Math.Min(s1.Length, s2.Length);

					using (var vm = new SelectHemTypeDialogViewModel())
					{
						var arcType = step.GetArcType();
						// A plain bend is preset as a hem with zero opening, closed above 180
						// degrees and open otherwise (190 gives closed, 160 gives open). An
						// existing hem presets its current type and opening.
						if (arcType == ArcType.Normal)
						{
							vm.Opening = 0;
							if (Math.Abs(step.Angle) > 180)
								vm.IsClose = true;
							else
								vm.IsOpen = true;
						}
						else
						{
							vm.Opening = step.Opening;
							vm.IsClose = arcType == ArcType.HemClosed;
							vm.IsOpen = arcType == ArcType.HemOpen;
							vm.IsTearDrop = arcType == ArcType.HemTearDrop;
						}

						var view = new SelectHemTypeDialogView();
						vm.InputElement = view.tbDistance;
						var d = DialogService.CreateDialog(App.GetLocString("label_Hem"), view, vm, DialogButtonsType.OkCancel);

						var p = d.ShowDialog() == true;

						// On OK one hem flag is set from the dialog choice, and a closed hem also
						// forces the opening to 0. Cancel leaves the step unchanged, and the
						// selection is cleared either way.
						if (p)
						{
							if (vm.IsOpen)
							{
								step.IsOpen = true;
								step.Opening = vm.Opening;
							}
							else if (vm.IsTearDrop)
							{
								step.IsTearDrop = true;
							}
							else if (vm.IsClose)
							{
								step.IsClose = true;
								step.Opening = 0;
							}
						}

						UnselectEntity();
					}
				}
				else
				{
					UnselectEntity();
				}
			}
			else
			{
				UnselectEntity();
			}
		}

		/// <summary>
		/// Marks matching entities as selected without clearing earlier selections. OutlineList[0]
		/// and OutlineList[1] are walked with the same index, so the second list must be at least
		/// as long and in the same order. In DraftingList only BendLine entities are matched.
		/// </summary>
		public void SelectEntity(string id)
		{
			for (var i = 0; i < OutlineList[0].Count; i++)
			{
				if (OutlineList[0][i] is BendLine && (OutlineList[0][i] as BendLine)?.ID == id)
				{
					OutlineList[0][i].Selected = true;
					OutlineList[1][i].Selected = true;
				}
				if (OutlineList[0][i] is BendArc && (OutlineList[0][i] as BendArc)?.ID == id)
				{
					OutlineList[0][i].Selected = true;
					OutlineList[1][i].Selected = true;
				}
				if (OutlineList[0][i] is BendCurve && (OutlineList[0][i] as BendCurve)?.ID == id)
				{
					OutlineList[0][i].Selected = true;
					OutlineList[1][i].Selected = true;
				}
			}

			for (var i = 0; i < DraftingList.Count; i++)
			{
				if (DraftingList[i] is BendLine && (DraftingList[i] as BendLine)?.ID == id)
				{
					DraftingList[i].Selected = true;
				}
			}
		}

		/// <summary>
		/// Returns null when the id is absent or belongs to an entity of another bend type.
		/// </summary>
		protected BendLine GetBendLineById(List<Entity> list, string id)
		{
			return GetEntityById(list, id) as BendLine;
		}

		protected BendArc GetBendAcrById(List<Entity> list, string id)
		{
			return GetEntityById(list, id) as BendArc;
		}

		protected BendCurve GetBendCurveById(List<Entity> list, string id)
		{
			return GetEntityById(list, id) as BendCurve;
		}

		/// <summary>
		/// Returns the first BendLine, BendArc or BendCurve whose ID equals id, or null. Entities
		/// of other types are never matched.
		/// </summary>
		protected Entity GetEntityById(List<Entity> list, string id)
		{
			for (var i = 0; i < list.Count; i++)
			{
				if (list[i] is BendLine && (list[i] as BendLine)?.ID == id)
				{
					return list[i];
				}
				if (list[i] is BendArc && (list[i] as BendArc)?.ID == id)
				{
					return list[i];
				}
				if (list[i] is BendCurve && (list[i] as BendCurve)?.ID == id)
				{
					return list[i];
				}
			}
			return null;
		}

		public void UnselectEntity()
		{
            Entities.ClearSelection();
			Invalidate();
		}

		/// <summary>
		/// An angle id is split with Profile.ExtractEdgeId and its second part is used, so the
		/// angle resolves to the step with that id. Returns null when no step matches. id must be
		/// non-empty because its first character is read.
		/// </summary>
		protected SequenceStep GetSequenceStepById(string id)
		{
			if (id[0] == '(')
			{
				var infos = Profile.ExtractEdgeId(id);
				id = infos[1];
			}

			return ViewModel.Profile.Sequence.Where(s => s.ID == id).FirstOrDefault();
		}

		/// <summary>
		/// Loads the clicked step's value into the shared EditField together with a unit tag and
		/// label, then places the input box at the mouse. A line yields a width change, conicity,
		/// curve width or length, and an angle yields degrees rounded to one decimal.
		/// </summary>
		protected void ShowInlineEdit(string id)
		{
			var isLine = id[0] != '(';

			var step = GetSequenceStepById(id);

			if (step == null) return;

			SelectEntity(id);
			if (isLine)
			{
				isArc = false;
				if (ViewModel.DoChangeProfileWidth)
				{
					// The width offset is added to the step length only if the result stays
					// positive. For example, length 10 with offset -4 becomes 6, while offset -12
					// is ignored. The profile is then rebuilt and zoomed to fit.
					if (step.Length + ViewModel.ProfileWidthOffset > 0)
					{
						step.Length += ViewModel.ProfileWidthOffset;

						GetProfileFromSequence();
                        FullRefresh();
                        this.ZoomFit(50);
                    }

					CurrentPointerPosition = null;
				}
				else
				{
					if (ViewModel.ConicityMenuSelected)
					{
						// In inch mode the stored value is multiplied by inchFactor and tagged
						// "inch", otherwise it is shown as stored with tag "mm". Both are rounded
						// to three decimals.
						if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
						{
							ViewModel.Profile.EditField = Math.Round(step.Conicity * inchFactor, 3);
							ViewModel.InputTag = "inch";
						}
						else
						{
							ViewModel.Profile.EditField = Math.Round(step.Conicity, 3);
							ViewModel.InputTag = "mm";
						}
						ViewModel.InputLabel = App.GetLocString("label_Conical");
					}
					else
					{
						if (step is SequenceCurve)
						{
							var curve = (SequenceCurve)step;
							if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
							{
								ViewModel.Profile.EditField = Math.Round(curve.CurveWidth * inchFactor, 3);
								ViewModel.InputTag = "inch";
							}
							else
							{
								ViewModel.Profile.EditField = Math.Round(curve.CurveWidth, 3);
								ViewModel.InputTag = "mm";
							}
							ViewModel.InputLabel = App.GetLocString("lbl_Width");
						}
						else
						{
							if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
							{
								ViewModel.Profile.EditField = Math.Round(step.Length * inchFactor, 3);
								ViewModel.InputTag = "inch";
							}
							else
							{
								ViewModel.Profile.EditField = Math.Round(step.Length, 3);
								ViewModel.InputTag = "mm";
							}
							ViewModel.InputLabel = App.GetLocString("label_Length");
						}
					}
				}
			}
			else if (!isLine && !ViewModel.DoChangeProfileWidth && !ViewModel.ConicityMenuSelected)
			{
				isArc = true;
				Debug.WriteLine("Angle = {0}", step.Angle);
				ViewModel.Profile.EditField = Math.Round(step.Angle, 1);
				ViewModel.InputTag = "°";
				ViewModel.InputLabel = App.GetLocString("label_Angle");
			}
			else
			{
				UnselectEntity();
			}

			// The input box opens unless a width change is active or an angle was clicked in
			// conicity mode, and its second box sits 30 pixels above the pointer. In the other
			// cases the edit and conicity menu choices are dropped.
			if (!ViewModel.DoChangeProfileWidth && (isLine || !ViewModel.ConicityMenuSelected))
			{
				isInlineEdit = true;

				// get current mouse position
				WPoint mouseWinPosition = Mouse.GetPosition(this);

				// show inline input edits
				ViewModel.InputX = (int)mouseWinPosition.X;
				ViewModel.InputY = (int)mouseWinPosition.Y;
				ViewModel.InputX2 = (int)mouseWinPosition.X;
				ViewModel.InputY2 = (int)mouseWinPosition.Y - 30;
				ViewModel.InputVisible = Visibility.Visible;

				// focus on input box
				Messenger.Default.Send(new NotificationMessage("DoFocus"));
			}
			else
			{
				ViewModel.EditMenuSelected = false;
				ViewModel.ConicityMenuSelected = false;
			}

		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			// The event position is converted to the point type the Handle* methods expect.
			var mousePos = GetMousePosition(e).ConvertPoint();
			
			HandleMouseUp(mousePos);
		}

		protected void HandleMouseDown(Point mousePos)
		{

			// The press is projected onto the drawing plane and snapped to the grid. A null snap
			// result aborts the press before IsPressed is set.
			ScreenToPlane(mousePos, Plane, out Point3D start);

			CurrentPointerPosition = DraftingShape.SnapToGrid(start);

			if (CurrentPointerPosition == null)
				return;

			if (IsPressed == false)
			{
				var isEntityClicked = false;
				// In 2D select mode a hit entity clears the menu choices, becomes selected, and
				// starts the 500 ms long-press timer. Its id is kept in selectedEntityId for the
				// comparison in HandleMouseUp.
				if (IsSelecting && ViewModel.IsView2D)
				{
					var id = FindClosestEntity(mousePos);

					//if mouse down on an entity
					if (id != "")
					{
						ViewModel.EditMenuSelected = false;
						ViewModel.SettingsMenuSelected = false;
						ViewModel.ConicityMenuSelected = false;
						isMouseDownOnEntiy = true;
						isEntityClicked = true;

						mouseDownTime = DateTime.Now;

						mouseDownTimer = new DispatcherTimer();
						mouseDownTimer.Interval = TimeSpan.FromMilliseconds(500);
						mouseDownTimer.Tick += MouseDownTimer_Tick;
						mouseDownTimer.Start();

						selectedEntityId = id;
						Console.WriteLine("Selected Entity id: {0}", selectedEntityId);
						SelectEntity(id);
					}
					else
					{
						UnselectEntity();
					}
				}

				IsPressed = true;

				// A new shape is created only when drawing, no entity was hit, no width change is
				// pending and no drafting function is chosen. Any tool not listed falls back to a
				// line.
				if (IsDrawing
                    && isEntityClicked == false
					&& !ViewModel.DoChangeProfileWidth
					&& ViewModel.SelectedDraftingFunction == Seltevik.App.ViewModels.DraftingFunction.Nothing)
				{
					IsPointerMoved = true;

					switch (ViewModel.SelectedDrawingTool)
					{
						case DrawingTool.Line:
							_draftingShape = new DraftingLine();
							break;
						case DrawingTool.Arc:
							_draftingShape = new DraftingCurve();
							break;
                        case DrawingTool.Freehand:
							_draftingShape = new DraftingFreehand();
							break;
						default:
							_draftingShape = new DraftingLine();
							break;
					}

					_draftingShape.HandleMouseDown(mousePos);

					// LastProfilePoint is read after the shape's first press, so HandleMouseMove
					// can ignore drags within 2 units of it.
					LastProfilePoint = ((DraftingShape)_draftingShape)?.LastProfilePoint;
					PaintBackBuffer();
					SwapBuffers();
				}
				else if (IsBendOrder && !ViewModel.DoChangeProfileWidth)
				{
					var entityIx = GetEntityUnderMouseCursor(mousePos);
					if (entityIx != -1)
					{
						if (Entities[entityIx].LayerName == "BendingCircles")
						{
							// Bend-order mode picks the nearest marker within 20 units: angle
							// lines (ids starting with '(') by their midpoint, and arcs whose
							// direction angle is non-negative by their centre. Ties go to the
							// line. The k-th angle line maps to DraftingList index 2k+1, so the
							// second angle line (k = 1) selects index 3.
							var m1 = OutlineList[0].Where(e => e is BendLine unLine && unLine.ID[0] == '(').Select(e => DistToMid(e, start)).ToArray();
							var m2 = OutlineList[0].Where(e => e is BendArc { Direction.AngleInXY: >= 0 }).Select(e => DistToCenter(e, start)).ToArray();
							var min1 = m1.Length > 0 ? m1.Min() : double.MaxValue;
							var min2 = m2.Length > 0 ? m2.Min() : double.MaxValue;

							var index = -1;
							if (min1 < 20 && min1 <= min2) index = (m1.ToList().IndexOf(min1) * 2) + 1;
							else if (min2 < 20 && min2 < min1) index = OutlineList[0].FindIndex(e => e is BendArc && DistToCenter(e, start) == min2);
							
							if (index >= 0)
							{
								var arc = DraftingList[index] as BendArc;
								if (arc != null)
								{
                                    var bow = ViewModel.Profile.BendSetup.GetBow(arc.ID);

                                    // An arc whose numbering is complete is not renumbered,
                                    // meaning it is valid and either has no second step or already
                                    // has BendOrder2. Clicking it toggles the simulation between
                                    // its orders: with orders 3 and 7, showing 3 switches to 7,
                                    // and anything else shows 3.
                                    if (arc.BendOrderValid && (!bow.EnableSecondStep || bow.EnableSecondStep && arc.BendOrder2 != 0))
                                    {
                                        if (ViewModel.SimuOrderNumber == arc.BendOrder1 && arc.BendOrder2 != 0) ViewModel.SimuOrderNumber = arc.BendOrder2;
										else ViewModel.SimuOrderNumber = arc.BendOrder1;
									}
									else
									{
										// Otherwise the next free number goes to BendOrder1, or to
										// BendOrder2 once the first is set. With nextOrderNumber 4
										// and an unnumbered arc, BendOrder1 becomes 4, the counter
										// becomes 5 and the simulation shows 4.
										if (arc.IsBend && bow != null && !bow.EnableSecondStep) 
										{
											arc.BendOrder1 = nextOrderNumber;
											arc.BendOrder2 = 0;
											nextOrderNumber++;
                                        }
										else
										{
											if (arc.BendOrder1 == 0)
											{
												arc.BendOrder1 = nextOrderNumber;
												nextOrderNumber++;
											}
											else if (arc.BendOrder2 == 0)
											{
												arc.BendOrder2 = nextOrderNumber;
												nextOrderNumber++;
											}
										}
										
										// Bend positions are recomputed and the simulation jumps
										// to the newest number before ChangeBendorder is called.
										SetBendPos();
										ViewModel.SimuOrderNumber = nextOrderNumber - 1;
										ChangeBendorder();
									}
								}
								else if (DraftingList[index] is BendCurve)
								{
									var curve = DraftingList[index] as BendCurve;
									if (curve.BendOrderValid)
									{
										ViewModel.SimuOrderNumber = curve.BendOrder1;
									}
									else
									{
										curve.BendOrder1 = nextOrderNumber;
										nextOrderNumber++;
									}
									SetBendPos();
									ViewModel.SimuOrderNumber = nextOrderNumber - 1;
									ChangeBendorder();
								}
							}
						}
						else if (Entities[entityIx].LayerName == "BendingStart")
						{
                            // Only the start marker tagged "END" reacts: it flips which side the
                            // short part starts on and flags conicity as changed before the bend
                            // order is recomputed.
                            if (Equals(Entities[entityIx].EntityData, "END"))
                            {
								ViewModel.Profile.BendSetup.StartShortPartInside = !ViewModel.Profile.BendSetup.StartShortPartInside;
								ConicityChanged = true;
								
								SetBendPos();
								ChangeBendorder();
							}
						}
					}

				}
				else if (ViewModel.SelectedDraftingMode == DraftingMode.Align)
				{
					var entityIx = GetEntityUnderMouseCursor(mousePos);
					var id = FindClosestEntity(mousePos, true);

					if (id != "")
					{
						var entity = GetBendLineById(DraftingList, id);
						if (entity != null)
						{
							// Align mode turns the clicked line onto the nearest axis, using an
							// offset equal to the negated line angle in degrees and folded into
							// roughly ±45. A line at 30° gives -30, one at 100° gives -100+90 =
							// -10, and one at 170° gives 180-170 = 10.
							double offset = -Math.Round(MathUtil.Rad2Deg(entity.Direction.AngleInXY), 2);
							if (Math.Abs(offset) > 45 && Math.Abs(offset) < 135)
							{
								if (offset > 0)
									offset -= 90;
								else
									offset = 90 + offset;
							}
							else if (Math.Abs(offset) > 135)
							{
								if (offset > 0)
									offset -= 180;
								else
									offset = 180 + offset;
							}

							RotateDrawing(offset);
							if (IsBendOrder)
							{
								ChangeBendorder();
							}
						}

					}

					// One align click always ends align mode: the prompt is cleared and the
					// previous mode restored, whether or not a line was hit.
					ViewModel.DrawingMessage = "";
					ViewModel.SelectedDraftingMode = ViewModel.PrevDraftingMode;
				}
				else if (IsSelecting && !ViewModel.DoChangeProfileWidth && !ViewModel.IsView3D)
				{
					var entityIx = GetEntityUnderMouseCursor(mousePos);
				}
				else if (ViewModel.SelectedDraftingMode == DraftingMode.Measure)
				{
					// Measure mode feeds the press to the existing shape and repaints at once.
					if (_draftingShape != null)
					{
						_draftingShape.HandleMouseDown(mousePos);
						PaintBackBuffer();
						SwapBuffers();

						// Marks the viewport as dirty. It will be redrawn at the next Paint event.
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Sets DrawingAngle to the first step's angle plus offset, normalised by MathUtil.ModAngle
		/// and rounded to 0.1, then rebuilds the profile from the sequence. With an empty sequence
		/// nothing changes.
		/// </summary>
		public void RotateDrawing(double offset)
		{
			if (ViewModel.Profile.Sequence.Count > 0)
			{
				ViewModel.DrawingAngle = Math.Round(MathUtil.ModAngle(ViewModel.Profile.Sequence[0].Angle + offset), 1);

				GetProfileFromSequence();

				FullRefresh();
                this.ZoomFit(50);
                Invalidate();
			}
		}

		/// <summary>
		/// Fires once after a 500 ms hold and stops itself so it cannot repeat. The main input is
		/// placed 20 px left of and 100 px above the pointer, and the two side boxes 80 px above
		/// it, one 150 px to the left and one 118 px to the right.
		/// </summary>
		private void MouseDownTimer_Tick(object sender, EventArgs e)
		{
			mouseDownTimer.Stop();
			mouseDownTimer = null;

			// get current mouse position
			WPoint mouseWinPosition = Mouse.GetPosition(this);
			ViewModel.InputX = (int)mouseWinPosition.X - 20;
			ViewModel.InputY = (int)mouseWinPosition.Y - 100;
			ViewModel.InputX2 = (int)mouseWinPosition.X - 150;
			ViewModel.InputY2 = (int)mouseWinPosition.Y - 80;
			ViewModel.InputX3 = (int)mouseWinPosition.X + 150 - 32;
			ViewModel.InputY3 = (int)mouseWinPosition.Y - 80;

			ViewModel.EditMenuSelected = false;
			ViewModel.SettingsMenuSelected = false;
			ViewModel.ConicityMenuSelected = false;

			// If the menu was already open, the geometry is rebuilt and selectedEntityId is chosen
			// again from the current pointer position.
			if (ViewModel.MenuVisible == Visibility.Visible)
			{
				RegenerateProfileVertices();
				RegenerateProfilePath();
				RegenerateMetrics();
				Invalidate();

				// show menu settings
				selectedEntityId = FindClosestEntity(new Point((int)mouseWinPosition.X, (int)mouseWinPosition.Y));
			}
			// Once the menu is visible, HandleMouseUp takes its menu branch and does not open the
			// inline editor.
			ViewModel.MenuVisible = Visibility.Visible;

			// focus on input box
			Messenger.Default.Send(new NotificationMessage("DoFocus"));
		}


		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			Debug.WriteLine("Mouse down {0},m{1},{2}", e.OriginalSource, e.Device, e.ClickCount);

			base.OnMouseDown(e);

			// Only left-button presses inside the viewport reach HandleMouseDown.
			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			// "mousePos" is the 2d mouse position
			var mousePos = GetMousePosition(e).ConvertPoint();

			if (!Viewports[0].Contains(mousePos) || ViewModel == null)
			{
				return;
			}

			HandleMouseDown(mousePos);

			// Measure mode repaints and leaves the event unhandled. Every other mode marks it
			// handled, so the routed event stops reaching ordinary handlers further up.
			if (ViewModel.SelectedDraftingMode == DraftingMode.Measure)
			{
				PaintBackBuffer();
				SwapBuffers();

				// Marks the viewport as dirty. It will be redrawn at the next Paint event.
				Invalidate();
			}
			else
			{
				e.Handled = true;
			}

		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			base.OnTouchMove(e);
		}

		protected void HandleMouseMove(Point mousePos)
		{
			// Dragging past an edge while drawing pans by 5 on each axis the pointer has left, so
			// the view scrolls with a stroke dragged out of bounds.
			if (!Viewports[0].Contains(mousePos) || ViewModel == null)
			{
				if (ViewModel != null && IsDrawing)
				{
					if (mousePos.X > Viewports[0].Size.Width)
						PanLeft(5);
					if (mousePos.X < 0)
						PanRight(5);
					if (mousePos.Y > Viewports[0].Size.Height)
						PanUp(5);
					if (mousePos.Y < 0)
						PanDown(5);

					Invalidate();
				}
			}
			else if (IsPressed)
			{


				IsPointerMoved = true;

				if (ViewModel.MenuVisible == Visibility.Visible)
				{

				}
				else if (IsDrawing)
				{
                    ScreenToPlane(mousePos, Plane, out Point3D mouse_point);
                    // Moves closer than 2 units to the last profile point are ignored and skip the
                    // repaint, so small jitter at the previous end does not extend the shape.
                    if (LastProfilePoint != null && LastProfilePoint.DistanceTo(mouse_point) < 2)
                    {
						return;
					}
					if (_draftingShape != null)
					{
						_draftingShape.HandleMouseMove(mousePos);
                    }

                    PaintBackBuffer();
					SwapBuffers();

					// Marks the viewport as dirty. It will be redrawn at the next Paint event.
					Invalidate();
				}
				else
				{
					// Outside drawing mode any active shape, such as a measurement, follows the
					// pointer. The repaint always runs, but invalidation happens only when a shape
					// exists.
					_draftingShape?.HandleMouseMove(mousePos);

					PaintBackBuffer();
					SwapBuffers();

					// Marks the viewport as dirty. It will be redrawn at the next Paint event.
					if (_draftingShape != null)
						Invalidate();
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Moves without the left button held are ignored, so hovering changes nothing.
			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			var mousePos = GetMousePosition(e).ConvertPoint();

			HandleMouseMove(mousePos);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			// Leaving the control ends the press only while the menu is visible; otherwise
			// IsPressed stays set.
			if (ViewModel != null && ViewModel.MenuVisible == Visibility.Visible)
				IsPressed = false;

			IsPointerMoved = false;

			Invalidate();
		}

		/// <summary>
		/// Does nothing until the viewport exists. It locks rotation, hides the 3D aids and shows a
		/// flat front view fitted with margin 50. It also resets the view model to the Line tool
		/// and Select mode.
		/// </summary>
		public void Show2DView()
		{
			if (!IsViewportCreated)
				return;

			UpdateLayers();

			Viewports[0].Rotate.Enabled = false;
			Viewports[0].Pan.Enabled = true;
			Viewports[0].Zoom.Enabled = true;

			ActiveViewport.ViewCubeIcon.Visible = false;
			ActiveViewport.ViewCubeIcon.Enabled = false;
			ActiveViewport.OriginSymbol.Visible = false;
			ActiveViewport.CoordinateSystemIcon.Visible = false;

			SetView(viewType.Front);
			ActiveViewport.DisplayMode = displayType.Flat;
			this.ZoomFit(50);

			ViewModel.IsView2D = true;
			ViewModel.SelectedDrawingTool = DrawingTool.Line;
			ViewModel.SelectedDraftingMode = DraftingMode.Select;

			Invalidate();
		}

		public void ShowFlatView()
		{
			if (!IsViewportCreated)
				return;

            // Leaves drawing first, then applies the same viewport setup as Show2DView but draws
            // the flat sheet, fits with margin 20 and leaves the view-model tool and mode
            // unchanged.
            OnLeaveDrawing();
            UpdateLayers();

			ActionMode = actionType.None;
			Viewports[0].Rotate.Enabled = false;
			Viewports[0].Pan.Enabled = true;
			Viewports[0].Zoom.Enabled = true;

			ActiveViewport.ViewCubeIcon.Visible = false;
			ActiveViewport.ViewCubeIcon.Enabled = false;
			ActiveViewport.OriginSymbol.Visible = false;
			ActiveViewport.CoordinateSystemIcon.Visible = false;

			SetView(viewType.Front);
			ActiveViewport.DisplayMode = displayType.Flat;
            DrawFlatSheet();
            this.ZoomFit(20);
			Invalidate();
		}
	}
}
