/*
 * Shows a live device camera on a plane and saves snapshots of it as PNG files. Awake sizes the
 * object to the screen, and Start opens the front camera through the OpenCamera coroutine, which
 * asks for camera permission, builds a WebCamTexture and puts it on the plane's material. OnEnable
 * and OnDisable resume and pause that texture, and FlipCamera destroys it and reopens the other
 * side. TakePhoto renders m_Camera into a temporary RenderTexture, crops and scales the pixels and
 * saves them under GameSettings.PhotoPath, with the isTakingPhoto flag allowing one capture at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;

public class WebCamUtil : MonoBehaviour
{
    // NOTICE: 手机的宽高比要和相机的传感器的宽高比，即 3:4 一致
    private int m_WebCamWidth = 1440;
    /// <summary>
    /// Width and height requested of the camera; Awake replaces both with the screen size.
    /// </summary>
    private int m_WebCamHeight = 1080;
    /// <summary>
    /// Size of the RenderTexture each capture renders into; Awake sets it to the screen size,
    /// overwriting any inspector value.
    /// </summary>
    public int m_CaptureWidth = 1440;
    public int m_CaptureHeight = 1080;
    /// <summary>
    /// Values for OpenCamera's cameraType: front opens the last listed device, back the first.
    /// </summary>
    public const int WEB_CAM_FRONT = 0;
    public const int WEB_CAM_BACK = 1;
   
   
   
    /// <summary>
    /// 拍照开始
    /// </summary>
    [SerializeField]
    public OnTakePhotoStart onTakePhotoStart;
    /// <summary>
    /// 拍照结束
    /// </summary>
    [SerializeField]
    public OnTakePhotoEnd onTakePhotoEnd;
    /// <summary>
    /// 请求相机授权
    /// </summary>
    [SerializeField]
    public OnRequestAuthorization onRequestAuthorization;

    /// <summary>
    /// 渲染摄像头面板 
    /// </summary>
    public GameObject m_Plane;
    /// <summary>
    /// 渲染摄像头到 RenderTexture 的相机
    /// </summary>
    public Camera m_Camera;
    /// <summary>
    /// 摄像头识别面部的区域
    /// </summary>
    public RectTransform m_FaceArea;
  
    /// <summary>
    ///  摄像头 FPS
    /// </summary>
    public int m_WebCamFPS;
    
    /// <summary>
    /// Side opened last, kept so PlayCamera reopens it and FlipCamera picks the other one.
    /// </summary>
    private int m_WebCamType;   
    private MeshRenderer m_PlaneRenderer;
    private Texture2D texture2D;
    private string m_DeviceName;
    private WebCamTexture m_WebCamTexture;
    /// <summary>
    /// Set in Start; until then PlayCamera, called from OnEnable, does not open a camera and leaves
    /// that to Start.
    /// </summary>
    private bool m_IsStarted;
    /// <summary>
    /// Guards TakePhoto; cleared only in the capture's completion callback.
    /// </summary>
    private bool isTakingPhoto;

    void Awake()
    {
        m_WebCamWidth = Screen.width;
        m_WebCamHeight = Screen.height;
        m_CaptureWidth = Screen.width;
        m_CaptureHeight = Screen.height;
        // Makes the x/z ratio match the screen, enlarged by 8%: for a 1080x1920 screen x is 1080 *
        // 1.08 / 1920 = 0.6075 and z is 1.08.
        transform.localScale = new Vector3(Screen.width * 1.08f / Screen.height, 1, 1.08f);
        Debug.Log("Screen width = " + Screen.width + ", height = " + Screen.height);
        // m_Plane must carry a MeshRenderer; the other methods toggle it to show or hide the feed.
        m_PlaneRenderer = m_Plane.GetComponent<MeshRenderer>();
    }

    void Start()
    {
        m_IsStarted = true;       
        StartCoroutine(OpenCamera(WEB_CAM_FRONT));
    }

    /// <summary>
    /// 拍照
    /// </summary>
    /// <param name="photoFileName">相对文件名</param>
    /// <param name="photoRect">需要截取的大小 (像素为单位)</param>
    /// <param name="photoSaveSize">图片实际保存的大小 (像素为单位)</param>
    public void TakePhoto(string photoFileName, Rect photoRect, Vector2 photoSaveSize)
    {
        // Without a playing feed nothing is captured and no callback is raised.
        if (m_WebCamTexture == null || !m_WebCamTexture.isPlaying)
        {
            return;
        }
        // A second call while a capture runs is ignored rather than queued.
        if (!isTakingPhoto)
        {
            //标记正在截图
            isTakingPhoto = true;
            //执行拍照开始方法
            if (onTakePhotoStart != null)
            {
                onTakePhotoStart.Invoke(photoFileName);
            }
            //开启拍照协程
            StartCoroutine(DoTakePhoto(m_Camera, photoFileName, photoRect, photoSaveSize, () => {
                // The feed stops after every photo; PlayCamera or enabling the object again shows
                // it.
                StopCamera();
                //拍照结束
                if (onTakePhotoEnd != null)
                {
                    onTakePhotoEnd.Invoke(photoFileName);
                }
                // Reset after the end callback, so a TakePhoto made from inside that callback is
                // ignored.
                isTakingPhoto = false;
            }));
        }
    }

    /// <summary>
    /// 进行拍照的协程
    /// </summary>
    /// <param name="camera">截图渲染相机</param>
    /// <param name="photoFileName">相对文件名</param>
    /// <param name="photoRect">需要截取的大小(像素为单位)</param>
    /// <param name="photoSaveSize">图片实际保存的大小(像素为单位)</param>
    /// <param name="onFinish">图片保存完毕回调</param>
    /// <returns></returns>
    IEnumerator DoTakePhoto(Camera camera, string photoFileName, Rect photoRect, Vector2 photoSaveSize,
           Action onFinish)
    {
        //设置渲染图片宽高，渲染图片抗锯齿等级
        RenderTexture renderTexture = new RenderTexture(m_CaptureWidth, m_CaptureHeight, 0);
        //设置目标渲染纹理，也可以理解为将相机的构件绘制到targetTexture中
        camera.targetTexture = renderTexture;
        // ReadPixels reads from the active RenderTexture, so it must be set before the read.
        RenderTexture.active = renderTexture;
        //手动开启相机渲染,只渲染摄像头的图像，不想渲染其它游戏物体，故需提前将其关闭     
        camera.Render();

        //读取屏幕像素信息
        Texture2D image = new Texture2D((int)photoRect.width, (int)photoRect.height, TextureFormat.RGB24, false);
        // Copies photoRect, in pixels of the m_CaptureWidth by m_CaptureHeight render, to the
        // image's origin; the image is exactly the rect's size.
        image.ReadPixels(photoRect, 0, 0);

        //等比例压缩图片
        TextureScale.Bilinear(image, (int)photoSaveSize.x, (int)photoSaveSize.y, false);
        image.Apply();

        //重置相关参数，以使用camera继续在屏幕上显示
        camera.targetTexture = null;
        // Restores on-screen rendering for the camera and frees the temporary target before the
        // coroutine yields.
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(renderTexture);

        //等整帧渲染完成，保存图片
        yield return new WaitForEndOfFrame();
        // Runs at the end of the frame; the image already holds its pixels, so only the saving
        // waits.
        SavePhoto(image, photoFileName);
        UnityEngine.Object.Destroy(image);
        //图片保存成功，执行回调
        onFinish();
    }

    /// <summary>
    /// 保存头像图片
    /// </summary>
    /// <param name="texture"></param>
    /// <param name="fileName"></param>
    private void SavePhoto(Texture2D texture, string fileName)
    {
        //转换为二进制
        byte[] bytes = texture.EncodeToPNG();
        // Plain concatenation with no separator added, so a fileName such as "avatar/1.png" lands
        // in an avatar folder under PhotoPath.
        string savePath = GameSettings.PhotoPath + fileName;
        string exportDir = Path.GetDirectoryName(savePath);
        // Also creates folders named inside fileName itself.
        if (!Directory.Exists(exportDir))
        {
            Directory.CreateDirectory(exportDir);
        }
        //存储图片
        if (Application.platform == RuntimePlatform.Android)
        {
            Zenlarel.FileHelper.Instance.WriteToFile2(savePath, bytes);
        } else
        {
            // On platforms other than Android, File.WriteAllBytes replaces any existing file of
            // that name.
            File.WriteAllBytes(savePath, bytes);
        }
    }

    public void PlayCamera()
    {
        m_PlaneRenderer.enabled = true;
        if (m_WebCamTexture != null)
        {
            m_WebCamTexture.Play();
        }
        // OnEnable runs before Start, so the first enable opens nothing here and Start opens the
        // camera; after Start, a missing texture is reopened with the last used side.
        if (m_IsStarted && m_WebCamTexture == null)
        {
            StartCoroutine(OpenCamera(m_WebCamType));
        }
    }

    public void StopCamera()
    {
        // Hides and pauses but keeps the texture, so PlayCamera resumes the same device.
        m_PlaneRenderer.enabled = false;
        if (m_WebCamTexture != null)
        {
            m_WebCamTexture.Stop();
        }
    }

    void OnEnable()
    {
        PlayCamera();
    }

    void OnDisable()
    {
        StopCamera();
    }

    public IEnumerator OpenCamera(int cameraType)
    {
        Debug.Log("[WebCamUtil] OpenCamera: request user authorization");
        // Waits until the permission request has been answered before checking the result.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            Debug.Log("[WebCamUtil] OpenCamera: success to acquire user authorization");
            WebCamDevice[] devices = WebCamTexture.devices;
            if (cameraType == WEB_CAM_FRONT)
            {
                // Front uses the last device in the list; with a single device, front and back
                // both open devices[0].
                m_DeviceName = devices[devices.Length - 1].name;
                m_WebCamTexture = new WebCamTexture(m_DeviceName, m_WebCamWidth, m_WebCamHeight, m_WebCamFPS);
                m_PlaneRenderer.material.mainTexture = m_WebCamTexture;//设置材质
                m_PlaneRenderer.enabled = true;//显示摄像头的面板
                //Ipad Pro的相机方向要水平翻转，可能是Cpu的问题导致打开前置摄像头的时候与后置摄像头一致
                //分辨率相同的情况下手机状态下要垂直翻转，需要旋转摄像头的显示方向
                m_Plane.transform.rotation = Quaternion.Euler(90, 270, 90);
            }
            else if (cameraType == WEB_CAM_BACK)
            {
                float xAngle = -90.0f;
                if (Application.platform == RuntimePlatform.Android)
                {
                    xAngle = 90.0f;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    xAngle = -90.0f;
                }
                else
                {
                    //默认还是90度
                    xAngle = 90.0f;
                }
                m_DeviceName = devices[0].name;
                m_WebCamTexture = new WebCamTexture(m_DeviceName, m_WebCamWidth, m_WebCamHeight, m_WebCamFPS);
                m_PlaneRenderer.material.mainTexture = m_WebCamTexture;//设置材质
                m_PlaneRenderer.enabled = true;//显示摄像头的面板
                // The back rotation uses x = -90 on iPhone and 90 on Android and every other
                // platform.
                m_Plane.transform.rotation = Quaternion.Euler(xAngle, 180, 360);
            }
            m_WebCamTexture.Play();
            // Recorded only after a successful open, so a denied request keeps the previous type.
            m_WebCamType = cameraType;
        } else
        {
            // Denial is reported only while no texture exists; this code never raises the event
            // with true.
            if (m_WebCamTexture == null && onRequestAuthorization != null)
            {
                onRequestAuthorization.Invoke(false);
            }
        }
    }

    public void FlipCamera()
    {
        StopCamera();
        // Destroying rather than only stopping makes OpenCamera build a new texture for the other
        // device.
        UnityEngine.Object.Destroy(m_WebCamTexture);
        m_WebCamTexture = null;
        int type = WEB_CAM_FRONT;
        // Any type other than front flips to front.
        if (m_WebCamType == WEB_CAM_FRONT)
        {
            type = WEB_CAM_BACK;
        } else
        {
            type = WEB_CAM_FRONT;
        }        
        StartCoroutine(OpenCamera(type));
    }

    /// <summary>
    /// Concrete UnityEvent subclasses marked Serializable so these events can be wired in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class OnTakePhotoStart : UnityEvent<string>
    { }

    [Serializable]
    public class OnTakePhotoEnd : UnityEvent<string>
    { }

    [Serializable]
    public class OnRequestAuthorization : UnityEvent<bool>
    { }
}
