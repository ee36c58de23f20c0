/*
 * Moves a UI box diagonally inside a container and reflects its direction whenever one of its edge
 * midpoints leaves the container rect. StartBouncing picks one of four diagonal directions and
 * caches both rect sizes; each Update then moves the box and tests for a bounce. A screen size
 * change from Core recentres the box and re-reads the rects at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class BouncingBoxWidget : MonoBehaviour
	{
		/// <summary>
		/// Order matches the edge points built in GetBouncingBoxExtends, so an index is cast
		/// straight to the normal of the wall that point crossed.
		/// </summary>
		enum NormalDirection
		{
			NONE = -1,
			UP,
			RIGHT,
			DOWN,
			LEFT,
		}

		[SerializeField] RectTransform bouncingBox;
		[SerializeField] RectTransform containerBox;
		[SerializeField] float speed = 1f; // in canvas units per second

		Vector2[] startDirections = new Vector2[4];
		Vector2 currentDirection = Vector2.zero;
		/// <summary>
		/// Remembers the last wall bounced off, so a box still outside that wall on following
		/// frames is not reflected back outward again.
		/// </summary>
		NormalDirection lastBounceNormalDirection = NormalDirection.NONE;
		Coroutine getNewRectSizesRoutine;
		Rect bouncingBoxRect;
		Rect containerRect;

		bool isBouncing;
		float bouncingBoxHalfWidth;
		float bouncingBoxHalfHeight;

		public void StartBouncing()
		{
			int randomStartDirection = Random.Range(0, startDirections.Length);
			currentDirection = startDirections[randomStartDirection];
			isBouncing = true;

			SetRectData();
		}

		public void StopBouncing()
		{
			isBouncing = false;
		}

		public void ResetBox()
		{
			bouncingBox.anchoredPosition = Vector2.zero;
		}

		void Awake()
		{
			startDirections[0] = new Vector2(1f, 1f);
			startDirections[1] = new Vector2(1f, -1f);
			startDirections[2] = new Vector2(-1f, -1f);
			startDirections[3] = new Vector2(-1f, 1f);

			Core.OnScreenSizeChanged += OnScreenSizeChanged;
		}

		void Update()
		{
			if (!isBouncing)
				return;

			UpdateBouncingBox();
		}

		void OnDestroy()
		{
			StopBouncing();
			startDirections = null;

			if (getNewRectSizesRoutine != null)
				StopCoroutine(getNewRectSizesRoutine);

			Core.OnScreenSizeChanged -= OnScreenSizeChanged;
		}

		void SetRectData()
		{
			containerRect = containerBox.rect;
			bouncingBoxRect = bouncingBox.rect;
			bouncingBoxHalfWidth = bouncingBoxRect.width / 2f;
			bouncingBoxHalfHeight = bouncingBoxRect.height / 2f;
		}

		void OnScreenSizeChanged(int newWidth, int newHeight)
		{
			ResetBox();
			getNewRectSizesRoutine = StartCoroutine(GetNewRectSizes());
		}

		IEnumerator GetNewRectSizes()
		{
			// Wait for the end of the frame to get right values from Rect 
			yield return new WaitForEndOfFrame();
			SetRectData();

			getNewRectSizesRoutine = null;
		}

		void UpdateBouncingBox()
		{
			UpdateBouncingBoxPosition();
			UpdateBounce();
		}

		void UpdateBouncingBoxPosition()
		{
			bouncingBox.anchoredPosition += speed * currentDirection * Time.deltaTime;
		}

		void UpdateBounce()
		{
			NormalDirection bounceNormalDirection = GetBounceNormalDirection(containerRect);

			if (bounceNormalDirection != NormalDirection.NONE && bounceNormalDirection != lastBounceNormalDirection)
			{
				Bounce(bounceNormalDirection);
			}
		}

		NormalDirection GetBounceNormalDirection(Rect containerRect)
		{
			Vector2[] bouncingBoxExtends = GetBouncingBoxExtends();

			for (int i = 0; i < bouncingBoxExtends.Length; i++)
			{
				// Points are checked in array order and the first one outside wins, so in a corner
				// only one wall is bounced per frame; a box past both the bottom and the left
				// bounces off the bottom first.
				if (!containerRect.Contains(bouncingBoxExtends[i]))
				{
					return (NormalDirection)i;
				}
			}

			return NormalDirection.NONE;
		}

		Vector2[] GetBouncingBoxExtends()
		{
			Vector2[] extends = new Vector2[4];
			Vector2 position = bouncingBox.localPosition;
			// Index 0 is the bottom-edge midpoint, so leaving below maps to UP, the normal
			// pointing back in; likewise left maps to RIGHT, top to DOWN and right to LEFT.
			extends[0] = new Vector2(position.x, position.y - bouncingBoxHalfHeight);
			extends[1] = new Vector2(position.x - bouncingBoxHalfWidth, position.y);
			extends[2] = new Vector2(position.x, position.y + bouncingBoxHalfHeight);
			extends[3] = new Vector2(position.x + bouncingBoxHalfWidth, position.y);

			return extends;
		}

		void Bounce(NormalDirection bounceNormalDirection)
		{
			Vector2 normalDirection = GetNormalDirectionVector(bounceNormalDirection);
			// Reflect keeps the component along the wall and flips the one along the normal: (1,
			// −1) hitting the bottom with normal (0, 1) becomes (1, 1).
			currentDirection = Vector2.Reflect(currentDirection, normalDirection);

			lastBounceNormalDirection = bounceNormalDirection;
		}

		Vector2 GetNormalDirectionVector(NormalDirection normalDirection)
		{
			switch (normalDirection)
			{
				case NormalDirection.UP:
					return Vector2.up;

				case NormalDirection.RIGHT:
					return Vector2.right;

				case NormalDirection.DOWN:
					return Vector2.down;

				case NormalDirection.LEFT:
					return Vector2.left;
			}

			return Vector2.zero;
		}
	}	
}
