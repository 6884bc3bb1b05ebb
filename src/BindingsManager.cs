/*
 * Stores player input bindings in player prefs, one string per registered action set under the key
 * "Bindings " plus the set name, and passes save, load and snapshot calls on to the input
 * structure held by InputManager. Awake clears those stored bindings once, unless a positive
 * bindings version is already stored, and then writes version 1. The snapshot methods use a
 * separate "TMP_Bindings " key family, so a rebinding session can be undone by RestoreSnapshot.
 */
using InControl;
using PlayerPrefsWrapping;
using UnityEngine;

public class BindingsManager : MonoBehaviour 
{
	public PlayerActions PlayerInput => InputManager.HasInstance ? InputManager.Instance.PlayerInput : null;

	private const string KEY_BINDINGS_VERSION = "BindingsVersion";

    void Awake()
    {
	    if (PlayerPrefsWrapper.HasKey(KEY_BINDINGS_VERSION))
	    {
		    float bindingsVersion = PlayerPrefsWrapper.GetFloat(KEY_BINDINGS_VERSION);

		    // A stored version above zero means the one-time clear already ran, so saved bindings
		    // are kept.
		    if(bindingsVersion > 0)
			    return;
	    }

	    foreach (var set in InputManager.Instance.ActionSets)
	    {
		    PlayerPrefsWrapper.DeleteKey("Bindings " + set.SetName);
	    }
	    
	    PlayerPrefsWrapper.SetFloat(KEY_BINDINGS_VERSION, 1f);
    }
    
    public void SaveBindings () {
        PlayerInput.SaveAllBindings();
    }

    public void SaveSnapshot()
    {
	    PlayerInput.SaveTemporaryBindings();
    }

    public void RestoreSnapshot()
    {
	    PlayerInput.LoadTemporaryBindings();
    }
    
    public void SaveAndUpdateBindings()
    {
	    foreach (var set in InputManager.Instance.ActionSets)
	    {
		    string setKey = "Bindings " + set.SetName;
			
		    //Save the loaded bindings to prefs
		    string bindings = set.Save();
		    PlayerPrefsWrapper.SetString(setKey, bindings);
		    
		    //Load the saved bindings to override old settings
		    PlayerInput.Load(bindings);
	    }
	    
	    // After every set is stored and reloaded, user data and minimum required bindings are
	    // applied again and the listen options are rebuilt.
	    PlayerActions.SetPlayerData(PlayerInput);
	    PlayerActions.CreateListenOptions(PlayerInput);
    }
    
    public void LoadBindings () {
        PlayerInput.LoadAllBindings();
    }

}
