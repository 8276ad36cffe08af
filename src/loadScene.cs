using UnityEngine;
using UnityEngine.SceneManagement;

public class loadScene : MonoBehaviour
{
    // called on mouse click
    public void OnMouseButton()
    {
        SceneManager.LoadScene("main");
    }

    public void restart()
    {
        // restarts the current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void backToHome()
    {
        SceneManager.LoadScene("menu");
    }
}
