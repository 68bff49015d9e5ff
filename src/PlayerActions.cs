/*
 * Handles what the player picks up, carries, drops and plugs in, and which ladders it starts or
 * stops using. The trigger callbacks keep two reach lists and the target socket up to date and
 * send "Select" messages to highlight things. Update moves the carried object to the carry point
 * and, on an Interact press, chooses between plugging in, socketing, dropping or picking up.
 * GetPriorityItem ranks what is in reach, and PickUpItem and DropItem switch an object's gravity,
 * colliders and constraints in opposite directions. Most effects on other objects go through
 * SendMessage, so the receivers must define matching method names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PlayerActions : MonoBehaviour {
	PlayerState					playerState;
	PlayerMovement				playerMovement;

	/// <summary>
	/// Update tints the player's sprite with colInteract whenever either reach list is non-empty,
	/// and with colRegular otherwise.
	/// </summary>
	public Color				colInteract;
	public Color				colRegular;

	public bool					grab				= false;
	public bool					enableAutoPlug		= false;

	Transform					carryOffset;
	Transform					placeOffset;
	
	/// <summary>
	/// Added to the carry point when a bulb is carried, so with the default a bulb rides 0.3 units
	/// above CarryOffset.
	/// </summary>
	public Vector3				bulbOffset			= new Vector3(0, 0.3f, 0);

	/// <summary>
	/// Seconds that must pass between accepted interactions; Update counts interactionCoolDown down
	/// to zero, and actions run only when it is exactly zero.
	/// </summary>
	float						interactionCoolDownTime	= 0.2f;
	/// <summary>
	/// Becomes true only when the Interact axis reads zero, so holding the button fires one action
	/// rather than one per frame.
	/// </summary>
	bool						interactButtonUp = true;
	bool						lightKeyUp			= true;

	/// <summary>
	/// Candidates in the order they entered reach; GetPriorityItem scans from the end, so later
	/// entries win ties.
	/// </summary>
	public List<GameObject>		pickUpsInReach;
	public List<GameObject>		interactorsInReach;

	/// <summary>
	/// The object being carried, or null with empty hands; many branches use this null check to
	/// tell the two states apart.
	/// </summary>
	public GameObject			pickUp;
	/// <summary>
	/// The ladder-type object in use; it is taken out of interactorsInReach while held, and
	/// OnTriggerEnter2D ignores it.
	/// </summary>
	public GameObject			interactor;
	/// <summary>
	/// Last socket touched while carrying something; on Interact a plug or bulb goes into it if the
	/// socket type matches and it is empty.
	/// </summary>
	public GameObject			socket;

    private GameObject          animText;

	float						interactionCoolDown;
	/// <summary>
	/// Tags the trigger callbacks treat as interactors rather than pickups.
	/// </summary>
	string[]					interactors	= new string[]{	"Ladder"
															};
	/// <summary>
	/// Tags treated as pickups; OnTriggerEnter2D loops to Length - 1 and so skips the last entry,
	/// while OnTriggerExit2D checks all three.
	/// </summary>
	string[]					pickUps		= new string[]{	"Light_Bulb",
		                                                    "Electro_Plug",
															"PickUp"
														};

	void Start() {
        interactionCoolDown = interactionCoolDownTime;
		// Looks up PlayerState on the object named Player rather than on this one.
		playerState			= GameObject.Find("Player").GetComponent<PlayerState>();
		pickUpsInReach 		= new List <GameObject>();
		carryOffset			= transform.Find("CarryOffset");
		placeOffset			= transform.Find("PlaceOffset");
	}

	void Update() {
		//UPDATING ASSETS
		var pickUpsInFront = pickUpsInReach.Count > 0;
		var interactorsInFront = interactorsInReach.Count > 0;
		GetComponent<SpriteRenderer>().color = (!pickUpsInFront && !interactorsInFront) ? colRegular : colInteract;

		// Keeps the carried object at the carry point every frame, keeping the object's own z.
		if(pickUp != null) {
			if( pickUp.GetComponent<ElectroPlugController>() ) {
				pickUp.transform.position			= new Vector3(carryOffset.position.x,
                                                                  carryOffset.position.y,
																  pickUp.transform.position.z);

				// Plug rotation follows its animation state: state 0 mirrors the carry angle (a
				// carry z of 30 gives 150) and state 1 copies it; other states leave the rotation
				// alone.
				if(pickUp.GetComponent<ElectroPlugController>().GetAnimState() == 0)
					pickUp.transform.eulerAngles = new Vector3 (0, 0, 180 - carryOffset.eulerAngles.z);

				else if(pickUp.GetComponent<ElectroPlugController>().GetAnimState() == 1)
					pickUp.transform.eulerAngles = new Vector3 (0, 0, carryOffset.eulerAngles.z);
				
			} else if(pickUp.GetComponent<BulbController>() ) {
				// Bulbs are moved through the rigidbody instead of the transform, offset by
				// bulbOffset.
				pickUp.GetComponent<Rigidbody2D>().MovePosition(new Vector3(carryOffset.position.x,
                                                                            carryOffset.position.y,
																            pickUp.transform.localPosition.z) + bulbOffset);
			}
		}

        // Counts down by frame time and clamps an overshoot to zero so the == 0 checks below can
        // pass; 0.05 minus a 0.1 frame gives -0.05, which is reset to 0 on the next frame.
        if (interactionCoolDown > 0) {
            interactionCoolDown -= Time.deltaTime;
        } else if (interactionCoolDown < 0) {
            interactionCoolDown = 0;
        }

        //INTERACTION
        if (Input.GetAxis("Interact") == 0) {
            interactButtonUp = true;
        }
        // Only logs while the Pull axis is positive; nothing else reads it here.
        if (Input.GetAxis("Pull") > 0)
        {
            print("PULL");
        }

		switch(playerState.motion) {
            case PlayerState.Motion.walk:
                // Pressing up or down while not on a ladder starts the interactor that entered
                // reach last; the cooldown is checked but not restarted here.
                if (interactor == null && Mathf.Abs(Input.GetAxis("Vertical")) > 0) {
                    if(interactionCoolDown == 0) {
                        if(interactorsInFront) {
                            Interact(interactorsInReach[interactorsInReach.Count - 1]);
                        }
                    }
                }

                // The press is handled in order: plug into a facing electro socket, place a bulb
                // in a light socket, otherwise drop what is carried; with empty hands, pick up the
                // top-ranked item.
                if (Input.GetAxis ("Interact") == 1 && interactButtonUp) {
                    if(interactionCoolDown == 0) {
                        interactButtonUp = false;
                        interactionCoolDown = interactionCoolDownTime;
                        if(pickUp != null) {
                            if(socket != null) {
                                if(socket.GetComponent<ElectroSocketScript>() != null && pickUp.GetComponent<ElectroPlugController>() != null) {     
                                    // The socket must be empty and strictly on the side the player
                                    // faces: socket x 5, player x 3 and direction 1 give sign 1
                                    // and pass, while direction -1 fails and the plug is simply
                                    // dropped below.
                                    if( socket.GetComponent<ElectroSocketScript>().plugInside == null &&
                                        socket.transform.position.x != transform.position.x &&
                                        Math.Sign(socket.transform.position.x - transform.position.x) == playerState.direction ) {
										
                                        // The plug is kept in a local because DropItem clears
                                        // pickUp before the socket is told to take it.
                                        GameObject plug = pickUp;
                                        DropItem();
                                        playerState.SetAnimation(10,1);
                                        socket.SendMessage ("PlugIn", plug);
                                        plug.SendMessage ("Select", false);
                                        return;
                                    }
                                }

                                else if(socket.GetComponent<LightSocketScript>() != null && pickUp.GetComponent<BulbController>() != null)
                                    if(socket.GetComponent<LightSocketScript>().bulbInside == null) {
                                        // The bulb is not dropped here; the socket's BulbIn clears
                                        // pickUp when it takes it.
                                        GameObject bulb = pickUp;
                                        socket.SendMessage ("BulbIn", bulb);
                                        bulb.SendMessage ("Select", false);
                                        playerState.SetAnimation(12,1);
                                        return;
                                    }
                            }
                            // Reached when there is no socket, the types don't match, or the
                            // socket is full or behind the player.
                            playerState.SetAnimation(9,1);
                            DropItem();
						
                        } else if(pickUpsInFront) {
							PickUpItem(GetPriorityItem());
                        }
                    }
                } break;
		
		
            // On a ladder the only action is leaving it with Interact, under the same cooldown and
            // release rules.
            case PlayerState.Motion.climb:
                if (Input.GetAxis ("Interact") == 1 && interactButtonUp) {
                    if(interactionCoolDown == 0) {
                        interactButtonUp = false;
                        interactionCoolDown = interactionCoolDownTime;
                        StopInteraction ();
                    }
                } break;
	    }
	}

	/// <summary>
	/// Repeats the plug's placement in the physics step through its rigidbody, with the same angle
	/// rule as Update; bulbs are moved only from Update.
	/// </summary>
	void FixedUpdate() {
		if(pickUp != null) {
			if( pickUp.GetComponent<ElectroPlugController>() ) {
				pickUp.GetComponent<Rigidbody2D>().MovePosition(new Vector3(carryOffset.position.x, carryOffset.position.y,	pickUp.transform.position.z));
				if(pickUp.GetComponent<ElectroPlugController>().GetAnimState() == 0)
					pickUp.transform.eulerAngles = new Vector3 (0, 0, 180 - carryOffset.eulerAngles.z);
				else if(pickUp.GetComponent<ElectroPlugController>().GetAnimState() == 1)
					pickUp.transform.eulerAngles = new Vector3 (0, 0, carryOffset.eulerAngles.z);
			}
		}
	}

    /// <summary>
    /// Ranks reach candidates in four passes, each from the newest entry back: a bulb not in a
    /// socket, a plug not in a socket, any plug, then any bulb. With a socketed plug and a socketed
    /// bulb in reach, the first two passes find nothing and the plug wins. Objects with neither
    /// controller are never returned, and an empty list gives null.
    /// </summary>
    public GameObject GetPriorityItem()
    {
        for (int i = pickUpsInReach.Count - 1; i >=0; i--)
        {
            if (pickUpsInReach[i].GetComponent<BulbController>() != null && pickUpsInReach[i].GetComponent<BulbController>().GetSocket() == null)
            {
                return pickUpsInReach[i];
            }
        }
        for (int i = pickUpsInReach.Count - 1; i >= 0; i--)
        {
            if (pickUpsInReach[i].GetComponent<ElectroPlugController>() != null && pickUpsInReach[i].GetComponent<ElectroPlugController>().GetSocket() == null)
            {
                return pickUpsInReach[i];
            }
        }
        for (int i = pickUpsInReach.Count - 1; i >= 0; i--)
        {
            if(pickUpsInReach[i].GetComponent<ElectroPlugController>() != null)
            {
                return pickUpsInReach[i];
            }
        }
        for (int i = pickUpsInReach.Count - 1; i >= 0; i--)
        {
            if (pickUpsInReach[i].GetComponent<BulbController>() != null)
            {
                return pickUpsInReach[i];
            }
        }
        return null;
    }

	/// <summary>
	/// Hands PlayerState to the target through SendMessage and removes it from the reach list, so
	/// neither the walk branch nor the trigger callbacks start it again while it is in use.
	/// </summary>
	public void Interact(GameObject target) {
		target.SendMessage ("PlayerInteraction", playerState);
		interactor = target;
		interactorsInReach.Remove(interactor);
	}

	/// <summary>
	/// Expects interactor to be set; it is called from the climb branch and when the interactor's
	/// trigger is left.
	/// </summary>
	public void StopInteraction() {
		interactor.SendMessage ("StopPlayerInteraction", playerState);
		interactor = null;
	}

	/// <summary>
	/// Sets the item up to be carried: highlight off, no gravity, first collider off; the rest
	/// depends on its controller.
	/// </summary>
	public void PickUpItem(GameObject target) {
		target.SendMessage("Select", false);
		target.GetComponent<Rigidbody2D>().gravityScale = 0;
		target.GetComponents<CircleCollider2D>()[0].enabled = false;

		// Generic items get the carry animation here, since neither branch below applies to them.
		if (target.GetComponent<BulbController> () == null && target.GetComponent<ElectroPlugController> () == null) {
            playerState.SetAnimation(8, 1);
        }

		pickUp = target;
		pickUpsInReach.Remove(pickUp);


        BulbController targetBulb = pickUp.GetComponent<BulbController>();

        if (targetBulb != null)
        {
            // Bulbs expect at least three CircleCollider2D components, and all three are turned
            // off while carried.
            Collider2D[] colliders = target.GetComponents<CircleCollider2D>();
            colliders[0].enabled = false;
            colliders[1].enabled = false;
            colliders[2].enabled = false;
            // Taking a bulb out of a socket: the socket is told BulbOut, the bulb's socket link is
            // cleared and its rotation frozen; animation 13 is set with second argument 0 instead
            // of 1.
            if (targetBulb.GetSocket() != null)
            {
                playerState.SetAnimation(13, 0);
                targetBulb.GetSocket().SendMessage("BulbOut");
                targetBulb.SetSocket(null);
                target.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
                return;
            }
            else
            {
                playerState.SetAnimation(8, 1);
            }
        }

        ElectroPlugController targetPlug = pickUp.GetComponent<ElectroPlugController>();

		if (targetPlug != null) {
            // A socketed plug is pulled out and made dynamic; a free plug is told to Grab with
            // this transform. Both cases end the method.
            if (targetPlug.GetSocket() != null)
            {
                playerState.SetAnimation(11, 1);
                targetPlug.GetSocket().SendMessage("PullOut");
                target.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
                target.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
                targetPlug.SetSocket(null);
            }
            else
            {
                playerState.SetAnimation(8, 1);

                target.SendMessage("Grab", transform);
            } return;
		}
	}

	/// <summary>
	/// Reverses PickUpItem and needs pickUp to be non-null. The object is placed at PlaceOffset,
	/// made dynamic with free rotation and gravity 1, and pickUp is cleared last because every
	/// earlier step reads it.
	/// </summary>
	public void DropItem() {
		pickUp.GetComponent<Rigidbody2D>().gravityScale = 1;
		pickUp.GetComponents<CircleCollider2D>()[0].enabled = true;
		pickUp.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

		// Plugs get Drop with this transform, the counterpart of the Grab message sent on pickup.
		if (pickUp.GetComponent<ElectroPlugController>() != null) {
			pickUp.SendMessage("Drop", transform);
		}
        else if (pickUp.GetComponent<BulbController>() != null) {
            Collider2D[] colliders = pickUp.GetComponents<CircleCollider2D>();
            colliders[0].enabled = true;
            colliders[1].enabled = true;
            colliders[2].enabled = true;
        }
		
		Rigidbody2D pickUpRB2D = pickUp.GetComponent<Rigidbody2D>();
		pickUpRB2D.MovePosition(placeOffset.position);
		pickUpRB2D.bodyType = RigidbodyType2D.Dynamic;
		
		pickUp.transform.eulerAngles = new Vector3 (0, 0, 0);
		pickUp.GetComponent<CircleCollider2D>().enabled = true;
		pickUp = null;
	}

	/// <summary>
	/// Sorts whatever enters the trigger: interactor tags go to interactorsInReach; a socket offers
	/// its contents as a pickup or, while something is carried, becomes the target socket; pickup
	/// tags join pickUpsInReach and are highlighted if they rank first and hands are empty.
	/// </summary>
	void OnTriggerEnter2D(Collider2D coll) {
		if (coll.gameObject == interactor) return;

		for(int i = 0; i < interactors.Length; i++) {
			if(coll.gameObject.tag == interactors[i]) {
				interactorsInReach.Add(coll.gameObject);
				return;
			}
		}

        if(coll.gameObject.tag == "Light_Socket") {

            // A bulb in the socket becomes reachable through the socket and is highlighted at once
            // when hands are empty.
            GameObject bulbToSelect = coll.gameObject.GetComponent<LightSocketScript>().bulbInside;
            if(bulbToSelect != null) {
                pickUpsInReach.Add(coll.gameObject.GetComponent<LightSocketScript>().bulbInside);
                if(pickUp == null) bulbToSelect.SendMessage("Select", true);
            } else if(pickUp != null) {
                // Only a carried bulb moves the highlight from the previous light socket to this
                // one, but socket is set for any carried item.
                if(pickUp.GetComponent<BulbController>() != null) {
                    if(socket != null && socket.GetComponent<LightSocketScript>() != null) socket.SendMessage("Select", false);
                    coll.SendMessage("Select", true);
                } socket = coll.gameObject;
            }

        } else if(coll.gameObject.tag == "Electro_Socket") {
            
            GameObject plugToSelect = coll.gameObject.GetComponent<ElectroSocketScript>().plugInside;
            if(plugToSelect != null) {
                pickUpsInReach.Add(coll.gameObject.GetComponent<ElectroSocketScript>().plugInside);
                // Unlike the bulb case, a socketed plug is highlighted only if it ranks first in
                // GetPriorityItem.
                if(pickUp == null && plugToSelect == GetPriorityItem()) plugToSelect.SendMessage("Select", true);
			} else if(pickUp != null) {
                if(pickUp.GetComponent<ElectroPlugController>() != null) {                  
                    if(socket != null && socket.GetComponent<ElectroSocketScript>() != null) socket.SendMessage("Select", false);
                    coll.SendMessage("Select", true);
                } socket = coll.gameObject;
            }
        }

		// The held object is skipped, so carrying it into a trigger does not list it as reachable.
		for (int i = 0; i < pickUps.Length - 1; i++) {
			if (coll.gameObject.tag == pickUps [i] && coll.gameObject != pickUp) {
                pickUpsInReach.Add (coll.gameObject);
                if(coll.gameObject == GetPriorityItem() && pickUp == null)
                    coll.gameObject.SendMessage ("Select", true);
			}
		}
	}

	/// <summary>
	/// Mirrors OnTriggerEnter2D: leaving the active interactor ends the interaction, a socket drops
	/// its contents from reach or loses its highlight and target status, and pickups are removed.
	/// </summary>
	void OnTriggerExit2D(Collider2D coll) {
		if (coll.gameObject == interactor) {
			StopInteraction();
			return;
		}

		for(int i = 0; i < interactors.Length; i++)
			if(coll.gameObject.tag == interactors[i]) {
				interactorsInReach.Remove(coll.gameObject);
				return;
			}
		if(coll.gameObject.tag == "Light_Socket") {
            
            if(coll.gameObject.GetComponent<LightSocketScript>().bulbInside != null) {
                coll.gameObject.GetComponent<LightSocketScript>().bulbInside.SendMessage("Select", false);
                pickUpsInReach.Remove(coll.gameObject.GetComponent<LightSocketScript>().bulbInside);
            } else {    
                coll.gameObject.SendMessage("Select", false);
                if(socket == coll.gameObject) socket = null;
            }

        } else if(coll.gameObject.tag == "Electro_Socket") {

            if(coll.gameObject.GetComponent<ElectroSocketScript>().plugInside != null) {
                coll.gameObject.GetComponent<ElectroSocketScript>().plugInside.SendMessage("Select", false);
                pickUpsInReach.Remove(coll.gameObject.GetComponent<ElectroSocketScript>().plugInside);
            } else {            
                coll.gameObject.SendMessage("Select", false);
                if(socket == coll.gameObject) socket = null;
            }

        }
		
		for(int i = 0; i < pickUps.Length; i++) {
			if(coll.gameObject.tag == pickUps[i] && coll.gameObject != pickUp) {
				// GetPriorityItem runs before the removal, so this asks whether the leaving plug
				// was the highlighted one; bulbs are not deselected here.
				if(coll.gameObject == GetPriorityItem() && coll.gameObject.GetComponent<ElectroPlugController>()) coll.gameObject.SendMessage("Select", false);
				pickUpsInReach.Remove(coll.gameObject);
			}
		}
	}
}
