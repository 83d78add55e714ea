/*
 * Moves a transform from a start position fixed at construction toward an end transform, shaped by
 * three animation curves on an effect event. The end position is read again on each Lerp call, so
 * a moving target is followed. Callers drive progress by calling Lerp repeatedly with a completion
 * value, and DestroyMovingTransform destroys the moved object's GameObject.
 */
using UnityEngine;

namespace Battle
{
	public class TransformLerper
	{
		Transform _movingTransform;
		Vector3 _startPosition;
		Transform _endTransform;

		public TransformLerper(Transform movingTransform, Transform startTransform, Transform endTransform)
		{
			_movingTransform = movingTransform;
			// Only the start position is captured, so later movement of the start transform has no
			// effect.
			_startPosition = startTransform.position;
			_endTransform = endTransform;
		}

		// Lerp the moving transform.
		public void Lerp(float completion, EffectEvent particleEvent, Vector3 spawnOffset, Vector3 endOffset)
		{
			float position = particleEvent.moveCurve.Evaluate(completion);
			float offset = particleEvent.moveCurveX.Evaluate(completion);
			float height = particleEvent.moveCurveY.Evaluate(completion);

			_movingTransform.position = Vector3.Lerp(_startPosition + spawnOffset, _endTransform.position + endOffset, position);

			// offset to the height by a curve
			_movingTransform.SetYPos(_movingTransform.position.y + height);
			// Height is added in world Y, but the sideways offset is added to local X.
			_movingTransform.SetXPosLocal(_movingTransform.localPosition.x + offset);

			Vector3 newPosition = new Vector3();

			// experimental look ahead, DOES NOT WORK FOR ARBITRARY CURVES BEING PEAKS/OR ONLY HAVING 2 CONTROL POINTS
			float peakedPosition = particleEvent.moveCurve.Evaluate(completion + 0.05f);
			float peakedOffset = particleEvent.moveCurveX.Evaluate(completion + 0.05f);
			float peakedHeight = particleEvent.moveCurveY.Evaluate(completion + 0.05f);
			// The look-ahead point lerps between the raw start and end positions without
			// spawnOffset or endOffset, then adds the curve values in world space.
			newPosition = Vector3.Lerp(_startPosition, _endTransform.position, peakedPosition);
			newPosition.y += peakedHeight;
			newPosition.x += peakedOffset;


			_movingTransform.LookAt(newPosition);

		}

		public void DestroyMovingTransform()
		{
			Object.Destroy(_movingTransform.gameObject);

		}
	}

}
