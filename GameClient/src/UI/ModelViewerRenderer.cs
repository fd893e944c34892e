/*
 * Shows a 3D model in a UI RawImage by rendering it with an orthographic camera into a
 * RenderTexture. The constructor wires the camera, texture, image and a DragHandler together and
 * hangs a Pivot object under the camera. Assigning RenderingModel parents the model to that pivot,
 * then places the pivot in front of the camera and sizes the view from the mesh bounds. Subclasses
 * supply the drag handling.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public abstract class ModelViewerRenderer
	{
		protected RenderTexture renderTexture;
		public readonly Camera renderingCamera;

		protected RawImage image;
		protected GameObject pivotGameObject;
		protected GameObject model;
		private float distance;

		public ModelViewerRenderer(Camera renderingCamera, RenderTexture renderTexture, RawImage image)
		{
			this.renderingCamera = renderingCamera;
			this.renderTexture = renderTexture;
			this.image = image;
			// When any argument is null the errors are only logged: the image and camera are left
			// as they were, and no pivot or drag handler is created.
			if (InitializationVerification())
			{
				renderingCamera.targetTexture = renderTexture;
				image.enabled = true;
				image.raycastTarget = true;
				image.texture = renderTexture;
				renderingCamera.orthographic = true;
				DragHandler dragHandler = image.gameObject.AddComponent<DragHandler>();
				dragHandler.OnDragCallback = ProcessDrag;
				dragHandler.OnDragStartCallback = ProcessDragStart;
				Sensitivity = 0.5f;
				pivotGameObject = new GameObject("Pivot");
				pivotGameObject.transform.SetParent(renderingCamera.transform, false);
			}
		}

		public Transform GetPivot { get { return pivotGameObject.transform; } }

		protected abstract void ProcessDrag();
		
		protected abstract void ProcessDragStart();

		public virtual float Sensitivity { get; set; }

		public virtual float Distance
		{
			get { return distance; }
			set
			{
				distance = value;
				// Negative distances are clamped to 0.
				if (distance < 0)
				{
					distance = 0;
				}
			}
		}

		public virtual GameObject RenderingModel
		{
			get { return model; }
			set
			{
				// Replacing a model destroys the previous one; assigning null also destroys it and
				// then leaves no model.
				if (model != null && model != value)
				{
					UnityEngine.Object.Destroy(model);
					model = null;
				}

				if (value == null)
				{
					Debug.LogWarning("Model can not be null! It will be not setted");
					return;
				}
				model = value;
				model.transform.SetParent(pivotGameObject.transform, false);
				SetDistanceAndDefaultRotation();
			}
		}

		protected virtual void SetDistanceAndDefaultRotation()
		{
			if (model == null)
			{
				Debug.LogWarning("The model is not setted, so nearest point cannot be setted");
				return;
			}

			var mesh = model.GetComponentInChildren<SkinnedMeshRenderer>();

			if (mesh == null)
			{
				Debug.LogWarning("The model does not has a mesh component, so nearest point cannot be setted");
				return;
			}

			pivotGameObject.transform.localRotation =
				new Quaternion(0f, 0f, 0f, pivotGameObject.transform.rotation.w);

			// The pivot is reset to the camera's origin before it is pushed forward, so repeated
			// assignments don't pile up offsets.
			pivotGameObject.transform.localPosition = Vector3.zero;

			// The largest half-size of the mesh bounds sets both how far forward the pivot goes
			// and the view size.
			float dist =
				Mathf.Max(
					new float[] { mesh.bounds.extents.x, mesh.bounds.extents.y, mesh.bounds.extents.z });

			// For example, an extent of 1.5, a Distance of 0.5 and a near plane of 0.3 move the
			// pivot 2.3 units forward along the camera's forward axis.
			float distanceToObject = dist + distance + renderingCamera.nearClipPlane;

			pivotGameObject.transform.position = pivotGameObject.transform.position +
				renderingCamera.transform.forward * distanceToObject;

			// This shifts the mesh so that its bounds center, not its transform origin, sits on
			// the pivot.
			CompareCenters(pivotGameObject, mesh);

			// With a 512x256 texture, t is 2, so an extent of 1.5 gives an orthographicSize of
			// 0.75, or the height extent when that is larger.
			float t = renderTexture.width / (float)renderTexture.height;
			renderingCamera.orthographicSize = Mathf.Max(mesh.bounds.extents.y, dist / t);


			// When depth is the largest extent, a 90 degree turn about Y brings that long side
			// across the camera's view.
			if (dist == mesh.bounds.extents.z)
			{
				pivotGameObject.transform.rotation = Quaternion.Euler(0, 90, 0);
			}
		}

		protected virtual bool InitializationVerification()
		{
			bool correct = true;
			if (renderingCamera == null)
			{
				Debug.LogError("Rendering camera can't be null! Model viewer will not work correctly");
				correct = false;
			}

			if (renderTexture == null)
			{
				Debug.LogError("Render texture can't be null! Model viewer will not work correctly");
				correct = false;
			}

			if (image == null)
			{
				Debug.LogError("RawImage can't be null! Model viewer will not work correctly");
				correct = false;
			}

			return correct;
		}


		private void CompareCenters(GameObject mainObj, SkinnedMeshRenderer meshForCentralization)
		{
			// Moving the mesh onto the pivot first makes the offset exact: if the bounds center
			// then lies 0.4 above the pivot, the difference is 0.4 down, and the second move puts
			// the center on the pivot.
			meshForCentralization.transform.position = mainObj.transform.position;
			Vector3 difference = mainObj.transform.position - meshForCentralization.bounds.center;
			meshForCentralization.gameObject.transform.position = mainObj.transform.position + difference;
		}
	}
}
