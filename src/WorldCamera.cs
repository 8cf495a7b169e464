/*
 * Renders a camera into a RenderTexture shown on a RawImage and moves it by orbit, pan, zoom,
 * head-turn, walk and fly input. Position, Target and UpDirect are the shared state: Rho, Theta,
 * Phi and the view methods all rewrite them. Each FixedUpdate reads mouse and keys, applies the
 * moves whose Allow factor is positive, then copies the state onto the transforms. The texture is
 * rebuilt whenever the panel's pixel size changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldCamera : MonoBehaviour {
	public Transform CameraTrans;
	public Transform thisTrans;
	public RectTransform thisEdge;
	public RawImage thisCanvas;
	public Camera thisCamera;
	public RenderTexture thisTarget;
	/// <summary>
	/// Starts at zero, so the first FixedUpdate with a nonzero panel size replaces the texture made
	/// in Start.
	/// </summary>
	private Vector2Int lastRes;

	public Vector3 Position;
	public Vector3 Target;
	public Vector3 UpDirect;
	public float Near;
	public float Far;

	/// <summary>
	/// Speed factors for each input mode; zero or less turns that mode off in FixedUpdate.
	/// </summary>
	public float AllowPan;
	public float AllowRotate;
	public float AllowZoom;
	public float AllowWalk;
	public float AllowFly;
	public float AllowHead;

	private Vector2 MousePositionLast;
	private Vector2 MousePositionNew;
	private Vector2 MouseMoveDirection;

	/// <summary>
	/// Distance from Target; the setter keeps the direction and clamps to Near..Far, so those must
	/// be set before zooming.
	/// </summary>
	public float Rho {
		get { return Vector3.Distance(Position, Target); }
		set {
			value = Mathf.Clamp(value, Near, Far);
			Position = Target + (Vector3.Normalize(Position - Target) * value);
		}
	}

	/// <summary>
	/// Azimuth in radians in the XZ plane, from +X toward +Z; setting it keeps Phi and Rho,
	/// rebuilds Position and picks a horizontal UpDirect at the poles.
	/// </summary>
	public float Theta {
		get { return Mathf.Atan2(Position.z - Target.z, Position.x - Target.x); }
		set {
			float vphi = this.Phi;
			float vrho = this.Rho;
			this.Position = this.Target + ( new Vector3(Mathf.Cos(value)*Mathf.Cos(vphi), Mathf.Sin(vphi), Mathf.Sin(value)*Mathf.Cos(vphi)) * vrho );

			if (vphi <= -0.5f*Mathf.PI) {
				this.UpDirect = new Vector3(Mathf.Cos(value), 0.0f, Mathf.Sin(value));
			} else if (vphi >= 0.5f*Mathf.PI) {
				this.UpDirect = new Vector3(-Mathf.Cos(value), 0.0f, -Mathf.Sin(value));
			} else {
				this.UpDirect = Vector3.up;
			}
		}
	}

	/// <summary>
	/// Elevation in radians; the setter clamps to ±π/2 and at a pole uses a horizontal up vector
	/// along or against Theta, because Vector3.up would be parallel to the view there. Example: 2.0
	/// becomes π/2, putting Position straight above Target.
	/// </summary>
	public float Phi {
		get { return Mathf.Asin((Position.y - Target.y)/(Position-Target).magnitude); }
		set {
			float vtheta = this.Theta;
			float vrho = this.Rho;

			if (value <= -0.5f*Mathf.PI) {
				value = -0.5f*Mathf.PI;
				this.UpDirect = new Vector3(Mathf.Cos(vtheta), 0.0f, Mathf.Sin(vtheta));
			} else if (value >= 0.5f*Mathf.PI) {
				value = 0.5f*Mathf.PI;
				this.UpDirect = new Vector3(-Mathf.Cos(vtheta), 0.0f, -Mathf.Sin(vtheta));
			} else {
				this.UpDirect = Vector3.up;
			}
			this.Position = this.Target + ( new Vector3(Mathf.Cos(vtheta)*Mathf.Cos(value), Mathf.Sin(value), Mathf.Sin(vtheta)*Mathf.Cos(value)) * vrho );
		}
	}

	public void SetFirstPerson(Vector3 p, Vector3 t, Vector3 u) {
		this.Position = p;
		this.Target = t;
		this.UpDirect = u;
	}

	/// <summary>
	/// Angles are in degrees; Position orbits t.
	/// </summary>
	public void SetThirdPerson(Vector3 t, float th, float ph, float rh) {
		// Degrees to radians; rh is used as given, without the Near..Far clamp that Rho applies.
		th = th*Mathf.PI/180.0f;
		ph = ph*Mathf.PI/180.0f;
		this.Target = t;

		// ph is clamped before Position is built, as in the Phi setter, so the camera never passes
		// over a pole.
		if (ph <= -0.5f*Mathf.PI) {
			ph = -0.5f*Mathf.PI;
			this.UpDirect = new Vector3(Mathf.Cos(th), 0.0f, Mathf.Sin(th));
		} else if (ph >= 0.5f*Mathf.PI) {
			ph = 0.5f*Mathf.PI;
			this.UpDirect = new Vector3(-Mathf.Cos(th), 0.0f, -Mathf.Sin(th));
		} else {
			this.UpDirect = Vector3.up;
		}
		this.Position = t + new Vector3(Mathf.Cos(th)*Mathf.Cos(ph), Mathf.Sin(ph), Mathf.Sin(th)*Mathf.Cos(ph))*rh;
	}

	/// <summary>
	/// Every Allow factor becomes zero, which disables all input handling until they are set again.
	/// </summary>
	public void Reset() {
		SetFirstPerson(new Vector3(0,20,-40), Vector3.zero, Vector3.up);
		AllowFly = 0;
		AllowHead = 0;
		AllowPan = 0;
		AllowRotate = 0;
		AllowWalk = 0;
		AllowZoom = 0;
	}

	/// <summary>
	/// Position and Target shift together along the camera's screen axes, so view direction and
	/// distance are unchanged.
	/// </summary>
	public void MoveView(float X, float Y) {
		Vector3 dirX = -CameraTrans.right;
		Vector3 dirY = -CameraTrans.up;
		Vector3 move = dirX*X + dirY*Y;
		this.Position += move;
		this.Target += move;
	}

	public void ScrollView(float Z) {
		this.Rho += Z;
	}

	/// <summary>
	/// Turns the view in place: Target is swung around a fixed Position by subtracting x from the
	/// azimuth and adding y to the elevation of the view direction.
	/// </summary>
	public void HeadView(float x, float y) {
		Vector3 diff = Target - Position;
		float ptheta = Mathf.Atan2(diff.z, diff.x);
		float prho = diff.magnitude;
		float pphi = Mathf.Asin(diff.y/prho);

		ptheta -= x;
		pphi += y;

		Vector3 up;
		if (pphi <= -0.5f*Mathf.PI) {
			pphi = -0.5f*Mathf.PI;
			up = new Vector3(Mathf.Cos(ptheta), 0.0f, Mathf.Sin(ptheta));
		} else if (pphi >= 0.5f*Mathf.PI) {
			pphi = 0.5f*Mathf.PI;
			up = new Vector3(-Mathf.Cos(ptheta), 0.0f, -Mathf.Sin(ptheta));
		} else {
			up = Vector3.up;
		}
		// pos is built after the clamp, as in the Phi setter, so the view never turns over a pole.
		Vector3 pos = new Vector3(Mathf.Cos(ptheta)*Mathf.Cos(pphi), Mathf.Sin(pphi), Mathf.Sin(ptheta)*Mathf.Cos(pphi)) * prho;
		this.SetFirstPerson(Position, Position+pos, up);
	}

	/// <summary>
	/// dir_x is the camera's right flattened onto the ground and dir_z its flattened forward, so x
	/// and z move level whatever the pitch, and y moves straight up.
	/// </summary>
	public void WalkView(float x, float z, float y = 0) {
		Vector3 dir_x = Vector3.Normalize(Vector3.Cross(Vector3.up, CameraTrans.forward));
		Vector3 dir_z = Vector3.Normalize(Vector3.Cross(dir_x, Vector3.up));
		Vector3 dir = dir_x*x + dir_z*z + Vector3.up*y;
		this.Target += dir;
		this.Position += dir;
	}

	/// <summary>
	/// Maps x along flattened right, y along world up and z along camera forward into a unit
	/// vector; if these cancel, Normalize gives zero and forward is returned.
	/// </summary>
	public Vector3 GetDirection(Vector3 dir) {
		Vector3 forward = CameraTrans.forward;
		Vector3 dvp = Vector3.Normalize(Vector3.Normalize(Vector3.Cross(Vector3.up, forward))*dir.x + Vector3.up*dir.y + forward*dir.z);
		if (dvp.magnitude == 0) {
			return forward;
		}
		return dvp;
	}

	/// <summary>
	/// The old texture is destroyed before the camera and RawImage take the new one.
	/// </summary>
	void OnResized(Vector2 size) {
		Destroy(thisTarget);
		thisTarget = new RenderTexture((int)size.x, (int)size.y, 24);
		thisCanvas.texture = thisTarget;
		thisCamera.targetTexture = thisTarget;
	}

	// Start is called before the first frame update
	void Start () {
		thisTarget = new RenderTexture((int)thisEdge.rect.width, (int)thisEdge.rect.height, 24);
		thisCamera.targetTexture = thisTarget;
		thisCanvas.texture = thisTarget;
	}
	
	void FixedUpdate () {
		// The render texture follows the panel it is shown in, as in Start.
		Vector2Int size = new Vector2Int((int)thisEdge.rect.width, (int)thisEdge.rect.height);
		if (size != lastRes) {
			lastRes = size;
			this.OnResized(size);
		}

		MousePositionLast = MousePositionNew;
		MousePositionNew = Input.mousePosition;
		MouseMoveDirection = MousePositionNew - MousePositionLast;
		float MouseWheelMove = Input.GetAxis("Mouse ScrollWheel");

		// Only one mouse action runs per step: middle-button pan, else right-button orbit, else
		// head turning.
		if (MouseMoveDirection != Vector2.zero) {
			if (AllowPan > 0 && Input.GetMouseButton(2) && MousePositionNew != MousePositionLast) {
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
					// Ctrl pans ten times faster: a 20-pixel move with AllowPan 1 shifts 10 units
					// instead of 1.
					this.MoveView(MouseMoveDirection.x/2*AllowPan, MouseMoveDirection.y/2*AllowPan);
				} else {
					this.MoveView(MouseMoveDirection.x/20*AllowPan, MouseMoveDirection.y/20*AllowPan);
				}
			} else if (AllowRotate > 0 && Input.GetMouseButton(1) && MousePositionNew != MousePositionLast) {
				this.Theta -= MouseMoveDirection.x/400*AllowRotate;
				this.Phi -= MouseMoveDirection.y/400*AllowRotate;
			} else if (MousePositionNew != MousePositionLast) {
				if (AllowHead > 0) {
					this.HeadView(MouseMoveDirection.x/500*AllowHead, MouseMoveDirection.y/500*AllowHead);
				}
				Vector3 hitpoint = thisCamera.ScreenToWorldPoint(new Vector3(MousePositionNew.x, MousePositionNew.y, thisCamera.farClipPlane));
				Ray ray = new Ray(thisCamera.transform.position, hitpoint-thisCamera.transform.position);
			}
		}

		if (AllowZoom > 0 && MouseWheelMove != 0) {
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
				// Ctrl makes the wheel ten times stronger; scrolling up lowers Rho and moves
				// closer.
				this.Rho -= MouseWheelMove * 100 * AllowZoom;
			} else {
				this.Rho -= MouseWheelMove * 10 * AllowZoom;
			}
		}

		if (AllowWalk > 0) {
			if (Input.GetKey(KeyCode.W)) {
				this.WalkView(0, AllowWalk);
			}
			if (Input.GetKey(KeyCode.A)) {
				this.WalkView(-AllowWalk, 0);
			}
			if (Input.GetKey(KeyCode.S)) {
				this.WalkView(0, -AllowWalk);
			}
			if (Input.GetKey(KeyCode.D)) {
				this.WalkView(AllowWalk, 0);
			}
		}
		// Fly repeats the walk keys and adds Q and Z for up and down; with both modes on, their
		// moves add.
		if (AllowFly > 0) {
			if (Input.GetKey(KeyCode.W)) {
				this.WalkView(0, AllowFly);
			}
			if (Input.GetKey(KeyCode.A)) {
				this.WalkView(-AllowFly, 0);
			}
			if (Input.GetKey(KeyCode.S)) {
				this.WalkView(0, -AllowFly);
			}
			if (Input.GetKey(KeyCode.D)) {
				this.WalkView(AllowFly, 0);
			}
			if (Input.GetKey(KeyCode.Q)) {
				this.WalkView(0, 0, AllowFly);
			}
			if (Input.GetKey(KeyCode.Z)) {
				this.WalkView(0, 0, -AllowFly);
			}
		}

		// Applied after every move so the transforms show this step's input; LookAt takes UpDirect
		// so pole views keep a valid roll.
		thisTrans.position = Target;
		CameraTrans.position = Position;
		CameraTrans.LookAt(Target, UpDirect);
	}

	
}
